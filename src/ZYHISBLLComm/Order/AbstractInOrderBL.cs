/*
 * Defines the contract that nurse execution of inpatient formal orders works through. It covers
 * checking cure orders before execution, creating or reversing their bill records, and setting
 * order status on execution or revocation. It also covers cancelling or deleting charges, moving
 * orders to another department or charge item, and logging execution failures. Many members take
 * order IDs as one comma-separated string rather than a list. billType "0" means charging and any
 * other value means reversal, and the check and bill-creation members share that rule. The two
 * constructors mirror the base class; one also takes an ITransfer.
 */
using System.Collections.Generic;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 正式医嘱业务
    /// </summary>
    public abstract class AbstractInOrderBL : AbstractBLL
    {
        protected AbstractInOrderBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        protected AbstractInOrderBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 核对要执行的处置医嘱：作废或（billType "0" 计费时）已计费的不能执行；可执行时返回 ""
        /// </summary>
        public abstract string CheckCureOrderIsInvalid(IList<InOrder> inOrders, string billType);

        /// <summary>
        /// 处置医嘱执行生成的费用记录（billType "0" 计费为正数，其他为冲销负数）；已记账待执行（FLAG_EXEC 0）的医嘱不再生成，其费用ID逗号相隔附在 errCode 后
        /// </summary>
        public abstract IList<InBillRecord> CreateInBillRecordForExecCureOrder(IList<InOrder> inOrders, ref string errCode, string billType);

        /// <summary>
        /// 护士执行后置正式医嘱状态、执行护士与执行时间
        /// </summary>
        public abstract bool ModiInOrderStatusForNurseExec(decimal patInHosId, string inOrderIds, int orderStatus, int dispenseStatus, decimal babyId,
            int execTimes, string memo);

        /// <summary>
        /// 撤销执行：患者的正式医嘱（ID 逗号分隔）置为某状态（5 执行失败）
        /// </summary>
        public abstract bool ModiInOrderStatusByIdRevocation(decimal patInHosId, string inOrderIds, int orderStatus);

        /// <summary>
        /// 正式医嘱（ID 逗号分隔，带医生医嘱ID）
        /// </summary>
        public abstract IList<InOrder> SelecInOrdersDocOrderId(string inOrderIds);

        /// <summary>
        /// 撤销执行后医生医嘱也置为执行失败
        /// </summary>
        public abstract bool ModiDocOrderStatusById(decimal docOrderId);

        /// <summary>
        /// 要销账的医嘱费用记上销账人；医嘱有费用时为 true
        /// </summary>
        public abstract bool ModiBillRecordByIdInorder(string inOrderIds, string userSysId);

        /// <summary>
        /// 删去医嘱的费用并重算患者费用合计
        /// </summary>
        public abstract bool DeleteBillRecordById(string inOrderIds);

        /// <summary>
        /// 医嘱费用的执行标志置为 1，不再产生明细
        /// </summary>
        public abstract bool UpdateInOrderStatusFlagExec(string inOrderIds);

        /// <summary>
        /// 要执行的正式医嘱（本事务中读取）
        /// </summary>
        public abstract IList<InOrder> GetInOrderListWithLock(decimal patInHosId, string inOrderIds);

        /// <summary>
        /// Takes the same inputs as GetInOrderListWithLock: one admission ID and the order IDs
        /// separated by commas.
        /// </summary>
        public abstract IList<InOrder> GetInOrderList(decimal patInHosId, string inOrderIds);

        /// <summary>
        /// 记医嘱执行失败（failType 1 费用不足）
        /// </summary>
        public abstract bool AddOrderExeFailTrack(IList<InOrder> inOrders, int failType);

        /// <summary>
        /// Sets the executing department on every order named in the comma-separated ID list.
        /// </summary>
        public abstract bool UpdateInOrderExeDeptByInOrderId(string inOrderIds, string exeDeptId);

        /// <summary>
        /// 医嘱换计价（oldChargeId 为原计价）
        /// </summary>
        public abstract bool UpdateInordersChargePriceByInorderId(decimal inOrderId, decimal newChargeId, string chargeName, string spec, decimal price,
            int chargeType, decimal oldChargeId);
    }
}
