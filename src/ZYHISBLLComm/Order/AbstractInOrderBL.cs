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
        /// 处置医嘱执行生成的费用记录（billType "0" 计费为正数，其他为冲销负数）
        /// </summary>
        public abstract IList<InBillRecord> CreateInBillRecordForExecCureOrder(IList<InOrder> inOrders, ref string errCode, string billType);

        /// <summary>
        /// 护士执行后置正式医嘱状态、执行护士与执行时间
        /// </summary>
        public abstract bool ModiInOrderStatusForNurseExec(decimal patInHosId, string inOrderIds, int orderStatus, int dispenseStatus, decimal babyId,
            int execTimes, string memo);
    }
}
