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

        /// <summary>
        /// 只改患者指定正式医嘱（ID 逗号分隔）的状态
        /// </summary>
        bool UpdateOrderStatusOnlyInOrders(decimal patInHosId, string inOrderIds, int orderStatus);

        /// <summary>
        /// 正式医嘱，没有时为 null
        /// </summary>
        InOrder SelectInOrdersByOrderId(decimal inOrderId);

        /// <summary>
        /// 指定医嘱中未作废、尚未计费的（isAddInBillRecord "1" 记账在开医嘱时：没有已执行的费用）
        /// </summary>
        IList<decimal> SelectInOrderIdList(string inOrderIds, string isAddInBillRecord);

        /// <summary>
        /// 患者指定医嘱尚未执行（FLAG_EXEC 为 0）的费用记录ID
        /// </summary>
        IList<decimal> SelctInBillIdByInOrderId(decimal patInHosId, string inOrderIds);

        /// <summary>
        /// 改费用记录（ID 逗号分隔）的执行标志，记账时间取上下文
        /// </summary>
        bool ModifyInBillRecordFlagExecForExecNetWorkOrder(string inBillIds, int flagExec);

        /// <summary>
        /// 发药后改医嘱的发药状态与医嘱状态
        /// </summary>
        bool UpdateInOrderStatusById(decimal inOrderId, int dispenseStatus, int orderStatus);

        /// <summary>
        /// 医生医嘱改为某状态
        /// </summary>
        bool UpdateDocOrderStatusById(decimal docOrderId, int orderStatus);

        /// <summary>
        /// 医嘱（ID 逗号分隔）的费用记录记上销账人（EXEC_NURSE_ID），有费用时为 true
        /// </summary>
        bool UpdateInBillRecordOperator(string inOrderIds, string operatorId);

        /// <summary>
        /// 删去医嘱（ID 逗号分隔）的费用记录并重算患者费用合计
        /// </summary>
        bool DeleteInBillRecordByInOrderId(string inOrderIds);

        /// <summary>
        /// 医嘱（ID 逗号分隔）的费用记录执行标志置为 flagExec，有改到的行为 true
        /// </summary>
        bool UpdateInBillRecordFlagExecByInOrderId(string inOrderIds, int flagExec);

        bool UpdateInOrderExeDept(string inOrderIds, string exeDeptId);

        /// <summary>
        /// 换计价：计价、名称、规格、类别、价格
        /// </summary>
        bool UpdateInOrderChargePrice(decimal inOrderId, decimal chargeId, string chargeName, string spec, decimal price, int chargeType);

        /// <summary>
        /// 写执行失败记录（每条医嘱一行）
        /// </summary>
        bool InsertOrderExeFail(IList<InOrder> inOrders, int failType, string operatorId, DateTime createTime);
    }
}
