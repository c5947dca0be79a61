using ZYHISModel;

namespace ZYHISDAL.Order
{
    /// <summary>
    /// 医嘱跟踪（表 ORDER_TRACK）
    /// </summary>
    public interface IOrderTrackDAL
    {
        bool InsertOrderTrack(OrderTrack orderTrack);

        /// <summary>
        /// 为每条正式医嘱写一条跟踪记录（操作员、科室取上下文）
        /// </summary>
        bool InsertOrderTrackByInOrderIdStr(string inOrderIds, int trackType, string trackMemo);
    }
}
