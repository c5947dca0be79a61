/*
 * Builds an OrderTrack from a doctor order and the current user, department and time, with an
 * empty memo, and inserts it through IOrderTrackDAL.
 */
using ZYHISDAL.Order;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 医嘱跟踪
    /// </summary>
    public class FaceOrderTrack : AbstractBLL
    {
        public FaceOrderTrack(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 为医生医嘱写一条跟踪记录（trackType 0 录入）
        /// </summary>
        public bool AddOrderTrackByDocOrder(DocOrder docOrder, int trackType)
        {
            OrderTrack track = new OrderTrack();
            track.OrderId = docOrder.DocOrderId;
            track.OrderMainId = docOrder.OrderMainId;
            track.PatInHosId = docOrder.PatInHosId;
            track.TrackType = trackType;
            track.TrackTime = hisDataObj.DateTimeNow;
            track.OperatorId = hisDataObj.UserSysId;
            track.DeptId = hisDataObj.DeptId;
            track.TrackMemo = "";
            return GetDALInstance<IOrderTrackDAL>().InsertOrderTrack(track);
        }
    }
}
