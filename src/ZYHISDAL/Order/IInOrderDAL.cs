using System;
using System.Collections.Generic;
using System.Data;
using ZYHISModel;

namespace ZYHISDAL.Order
{
    /// <summary>
    /// 正式医嘱（表 IN_ORDER、IN_ORDER_EXTEND、ORDER_PRE_EXEC）
    /// </summary>
    public interface IInOrderDAL
    {
        bool InsertInOrders(InOrder inOrder);

        bool InsertInOrders(IList<InOrder> inOrders);

        bool InsertInOrderExtend(InOrderExtend inOrderExtend);

        bool InsertInOrderExtend(IList<InOrderExtend> inOrderExtends);

        InOrder SelectInOrderById(decimal inOrderId);

        /// <summary>
        /// 院区内指定ID（可带单引号）的正式医嘱，没有时为 null
        /// </summary>
        IList<InOrder> SelectInOrderList(decimal hospitalId, string inOrderIds);

        /// <summary>
        /// 患者指定ID的正式医嘱
        /// </summary>
        IList<InOrder> SelectInOrdersByIds(decimal patInHosId, string inOrderIds);

        /// <summary>
        /// 更新检验检查跟踪状态（扩展表），返回是否有医嘱被更新
        /// </summary>
        bool UpdateOrderStatusExtendByInOrderId(string inOrderIds, int trackType, string operatorId, string deptId);

        /// <summary>
        /// 护士执行：置医嘱状态、执行护士与最后执行、计费时间，返回更新的条数
        /// </summary>
        int UpdateInOrderStatusForExec(decimal patInHosId, string inOrderIds, int orderStatus, string nurseId, DateTime execTime);

        /// <summary>
        /// 正式医嘱对应到医生医嘱
        /// </summary>
        bool UpdateInOrderDocOrder(decimal inOrderId, decimal docOrderId, decimal orderMainId);

        /// <summary>
        /// 写入某日的预执行计划（每条医嘱一行，次数取频次的每日次数，无频次为 1），返回写入的条数
        /// </summary>
        int InsertOrderPreExec(decimal patInHosId, string inOrderIds, DateTime planDate);

        /// <summary>
        /// 同一组（ORDER_MAIN_ID）的正式医嘱行
        /// </summary>
        DataSet SelectInOrdersDsByOrderMainId(string orderMainId);
    }
}
