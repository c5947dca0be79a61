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

        /// <summary>
        /// 为患者的每条正式医嘱（ID 逗号分隔）写一条跟踪记录
        /// </summary>
        bool InsertOrderTrackByInOrderId(decimal patInHosId, string inOrderIds, int trackType, string trackMemo);

        /// <summary>
        /// 删去医嘱（ID 逗号分隔）的执行失败记录（没有也算成功）
        /// </summary>
        bool DeleteOrderExeFailTrack(string inOrderIds);
    }
}
