/*
 * Charges one inpatient's fixed daily fees through the DAL, stamping the run with hisDataObj's
 * time or, when it is absent, the database time.
 */
using ZYHISDAL.Charge;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.FixCharge
{
    /// <summary>
    /// 住院患者固定费用（床位费等按天记的费用）
    /// </summary>
    public class InFixChargePatsBL : AbstractBLL
    {
        public InFixChargePatsBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 记患者当天还没记过的固定费用；没有要记的也为 true
        /// </summary>
        public bool ChargePatFixChargeBySP(decimal patInHosId)
        {
            GetDALInstance<IInFixChargePatsDAL>().ChargePatFixCharge(patInHosId, hisDataObj == null ? DataBaseInfo.GetDataBaseNow() : hisDataObj.DateTimeNow);
            // The result is always true, so a caller learns of a problem only if the DAL call
            // throws.
            return true;
        }
    }
}
