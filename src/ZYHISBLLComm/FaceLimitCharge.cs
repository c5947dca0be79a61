/*
 * Checks whether an inpatient's prepaid deposit can cover new charges, either before clinical
 * execution or before doctors' orders are signed. When it cannot, it fills a Chinese message for
 * the caller and returns false. Each check gets its totals from the charge data layer by stay id
 * and compares the prepay left with the pending amount. The two-argument clinical overload first
 * works out a ward and charge-class overdraft limit, then passes it to the three-argument
 * overload.
 */
using ZYHISBLLComm.Order;
using ZYHISDAL.Charge;
using ZYHISDAL.In;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 住院费用限制：可用余额 = 预交金合计 − 费用合计 − 未记账医嘱金额
    /// </summary>
    public class FaceLimitCharge : AbstractBLL
    {
        public FaceLimitCharge(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public FaceLimitCharge(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 临床执行前检查预交金是否够付这些正式医嘱（没有医嘱时为本次金额 ChargeAmount）；IsOnlyLimitChargeThisTime 时只计本次费用，
        /// 否则连同其他未记账医嘱；limitAmount 为允许欠费的额度
        /// </summary>
        public bool CheckInPatPrepayLeftForClinical(ParamPatCharge param, ref string message, decimal limitAmount)
        {
            IChargeDAL dal = GetDALInstance<IChargeDAL>();
            // When an order id list is given, this time's amount is the total of those orders.
            // When the list is null, it is the caller's ChargeAmount.
            decimal thisTime = param.InOrderIdList == null ? param.ChargeAmount
                : dal.SelectInOrderTotal(param.PatInHosId, StringHelper.GetStrJoinFromList(param.InOrderIdList, ","));
            // When only this time is limited, pending equals thisTime. Otherwise the whole
            // unbilled-order total replaces it, and thisTime is not added on top.
            decimal pending = param.IsOnlyLimitChargeThisTime ? thisTime : dal.SelectUnbilledOrderTotal(param.PatInHosId);
            // A null prepay-left counts as 0.
            decimal left = dal.SelectPrepayLeft(param.PatInHosId) ?? 0;
            // Example: left 100, pending 150 and limit 30 give -20, so the check fails; a limit of
            // 60 passes. The message quotes thisTime, which can differ from pending.
            if (left - pending + limitAmount < 0)
            {
                message = "患者预交金余额" + left.ToString("0.00") + "元，不足支付本次费用" + thisTime.ToString("0.00") + "元！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 同上；给了病区（WardId）时允许欠到患者病区、费别的预交金下限设置（没有设置为 0），否则不许欠费
        /// </summary>
        public bool CheckInPatPrepayLeftForClinical(ParamPatCharge param, ref string message)
        {
            if (string.IsNullOrEmpty(param.WardId))
            {
                return CheckInPatPrepayLeftForClinical(param, ref message, 0);
            }
            // The patient's charge class feeds the limit lookup; a patient who is not found is
            // looked up with class -1.
            PatInHospital pat = GetDALInstance<IInPatsDAL>().SelectPatInHospital(param.PatInHosId);
            decimal limit = GetDALInstance<IInPatsDAL>().SelectPrepayLimit(param.WardId, pat == null ? -1 : pat.ChargeClassId);
            // A negative configured limit is clamped to 0, so the ward setting can only loosen the
            // check.
            return CheckInPatPrepayLeftForClinical(param, ref message, System.Math.Max(0, limit));
        }

        /// <summary>
        /// 签名前检查预交金是否够付这些医生医嘱：recordPrepay 返回其金额，totalPrepay 为同一批已算过的金额
        /// </summary>
        public bool CheckInPatOrderPrepayLeft(decimal patInHosId, string orderMainIds, OrderPropertyEnum orderProperty, ref decimal recordPrepay,
            decimal totalPrepay, ref string message)
        {
            IChargeDAL dal = GetDALInstance<IChargeDAL>();
            // recordPrepay is set before the comparison, so the caller receives it whether or not
            // signing is allowed.
            recordPrepay = dal.SelectDocOrderTotal(patInHosId, orderMainIds);
            decimal left = (dal.SelectPrepayLeft(patInHosId) ?? 0) - dal.SelectUnbilledOrderTotal(patInHosId);
            // No overdraft allowance applies here. Example: prepay 500, unbilled 200, totalPrepay
            // 250 and recordPrepay 80 give 300 - 330 = -30, so signing is refused.
            if (left - totalPrepay - recordPrepay < 0)
            {
                // The drug prefix is added only for STANDARD orders. The amount shown is the batch
                // total plus this record.
                message = "患者预交金余额" + left.ToString("0.00") + "元，不足支付" + (orderProperty == OrderPropertyEnum.STANDARD ? "药品" : "")
                    + "医嘱费用" + (totalPrepay + recordPrepay).ToString("0.00") + "元，不能签名！";
                return false;
            }
            return true;
        }
    }
}
