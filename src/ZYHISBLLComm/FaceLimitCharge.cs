using ZYHISBLLComm.Order;
using ZYHISDAL.Charge;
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
        /// 临床执行前检查预交金是否够付这些正式医嘱；IsOnlyLimitChargeThisTime 时只计本次医嘱，否则连同其他未记账医嘱；
        /// limitAmount 为允许欠费的额度
        /// </summary>
        public bool CheckInPatPrepayLeftForClinical(ParamPatCharge param, ref string message, decimal limitAmount)
        {
            IChargeDAL dal = GetDALInstance<IChargeDAL>();
            string ids = StringHelper.GetStrJoinFromList(param.InOrderIdList, ",");
            decimal thisTime = dal.SelectInOrderTotal(param.PatInHosId, ids);
            decimal pending = param.IsOnlyLimitChargeThisTime ? thisTime : dal.SelectUnbilledOrderTotal(param.PatInHosId);
            decimal left = dal.SelectPrepayLeft(param.PatInHosId) ?? 0;
            if (left - pending + limitAmount < 0)
            {
                message = "患者预交金余额" + left.ToString("0.00") + "元，不足支付本次费用" + thisTime.ToString("0.00") + "元！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 同上，不许欠费
        /// </summary>
        public bool CheckInPatPrepayLeftForClinical(ParamPatCharge param, ref string message)
        {
            return CheckInPatPrepayLeftForClinical(param, ref message, 0);
        }

        /// <summary>
        /// 签名前检查预交金是否够付这些医生医嘱：recordPrepay 返回其金额，totalPrepay 为同一批已算过的金额
        /// </summary>
        public bool CheckInPatOrderPrepayLeft(decimal patInHosId, string orderMainIds, OrderPropertyEnum orderProperty, ref decimal recordPrepay,
            decimal totalPrepay, ref string message)
        {
            IChargeDAL dal = GetDALInstance<IChargeDAL>();
            recordPrepay = dal.SelectDocOrderTotal(patInHosId, orderMainIds);
            decimal left = (dal.SelectPrepayLeft(patInHosId) ?? 0) - dal.SelectUnbilledOrderTotal(patInHosId);
            if (left - totalPrepay - recordPrepay < 0)
            {
                message = "患者预交金余额" + left.ToString("0.00") + "元，不足支付" + (orderProperty == OrderPropertyEnum.STANDARD ? "药品" : "")
                    + "医嘱费用" + (totalPrepay + recordPrepay).ToString("0.00") + "元，不能签名！";
                return false;
            }
            return true;
        }
    }
}
