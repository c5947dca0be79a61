/*
 * Loads and updates charge price items. With Transfer set, reads and updates join the caller's
 * transaction. Without it, reads use the base transfer and each ModiChargePrice call creates and
 * finishes its own.
 */
using ZYHISBLLComm;
using ZYHISDAL.Charge;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLAdmin.COMMNEW.ChargePrice
{
    /// <summary>
    /// 计价项目维护
    /// </summary>
    public class ChargeManagementBL : AbstractBLL
    {
        public ChargeManagementBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 调用方的事务；为 null 时每次修改自开事务并提交
        /// </summary>
        public ITransfer Transfer { get; set; }

        /// <summary>
        /// 按ID取计价项目，没有时为 null
        /// </summary>
        public ZYHISModel.ChargePrice GetChargePriceById(decimal chargeId)
        {
            // With no caller Transfer, this falls back to the base transfer, which this
            // constructor always creates itself.
            return GetDALInstance<IChargeManagementDAL>(Transfer ?? transfer).SelectChargePriceById(chargeId);
        }

        /// <summary>
        /// 保存计价项目的修改并同步计价项目选择表
        /// </summary>
        /// <param name="modiType">修改方式（2 价格调整）</param>
        /// <param name="memo">调整说明</param>
        /// <param name="oldChargeName">原名称</param>
        /// <param name="fileNo">调价文号</param>
        /// <param name="workStationId">工作站</param>
        public bool ModiChargePrice(ZYHISModel.ChargePrice chargePrice, int modiType, string memo, string oldChargeName, string fileNo, decimal workStationId)
        {
            ITransfer tran = Transfer ?? new Transfer();
            IChargeManagementDAL dal = GetDALInstance<IChargeManagementDAL>(tran);
            // Because && short-circuits, a failed price update leaves the selection table
            // untouched and returns false.
            bool ok = dal.UpdateChargePrice(chargePrice) && dal.UpdateSelectChargeTable(chargePrice);
            // Only a transfer created here is executed here. A caller-owned Transfer is left for
            // the caller to finish.
            if (Transfer == null)
            {
                tran.LastOperationSuccess = ok;
                tran.ExecuteAll();
            }
            return ok;
        }
    }
}
