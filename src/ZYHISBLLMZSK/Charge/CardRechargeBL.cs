/*
 * Read-only helpers for card top-up screens. One answers whether a charge class settles through
 * the outpatient network, returning the text "1" or "0". Two read a prepayment record or its
 * payment rows by prepayment ID. Each call builds its DAL or helper object when it runs, and the
 * class keeps no state between calls.
 */
using System.Data;
using ZYHISBLLComm;
using ZYHISDAL.Out;
using ZYHISModel;

namespace ZYHISBLLMZSK.Charge
{
    /// <summary>
    /// 就诊卡充值记录
    /// </summary>
    public class CardRechargeBL : AbstractBLL
    {
        public CardRechargeBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public CardRechargeBL(ZYUtilTools.ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 费别是否门诊联网结算（其联网病人类别为门诊联网）："1" 是，"0" 否
        /// </summary>
        public string IsNetWorkSettlePat(string chargeClassId)
        {
            // The text ID goes through Convert.ToInt32, so a null ID checks class 0 and
            // non-numeric text throws. The OutOrderBL is built on this instance's transfer and
            // context.
            return new ZYHISBLLComm.Order.OutOrderBL(transfer, hisDataObj).CheckChargeClassIsNetWork(System.Convert.ToInt32(chargeClassId)) ? "1" : "0";
        }

        /// <summary>
        /// 预交金记录，没有时为 null
        /// </summary>
        public OutPrepayRecord GetOutPrepayRecord(decimal outPrepayId)
        {
            return GetDALInstance<IOutPrepayRecordDAL>().SelectOutPrepayRecord(outPrepayId);
        }

        /// <summary>
        /// 预交金记录的支付（PAY_TYPE_ID、CARD_CODE、AMOUNT、BUSINESS_NO）
        /// </summary>
        public DataSet GetOutPrepayRecordDs(decimal outPrepayId)
        {
            return GetDALInstance<IOutPrepayRecordDAL>().SelectOutPrepayPaymentRecord(outPrepayId);
        }
    }
}
