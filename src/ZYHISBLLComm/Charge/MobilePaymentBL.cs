using System.Collections.Generic;
using System.Data;
using ZYHISDAL.Out;
using ZYHISModel;

namespace ZYHISBLLComm.Charge
{
    /// <summary>
    /// 移动（第三方）支付交易记录
    /// </summary>
    public class MobilePaymentBL : AbstractBLL
    {
        public MobilePaymentBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 院内交易号已成功的交易
        /// </summary>
        public DataSet SelectMobBalanceByHiSTrade(string tradeNoHis)
        {
            return GetDALInstance<IMobilePaymentRecordDAL>().SelectSucceededByTradeNoHis(tradeNoHis);
        }

        /// <summary>
        /// 写入交易记录，回填并返回其ID
        /// </summary>
        public decimal InsertMobilePaymentRecord(MobilePaymentRecord record)
        {
            record.MobPaymentId = GetDALInstance<IMobilePaymentRecordDAL>().InsertMobilePaymentRecord(record);
            return record.MobPaymentId;
        }

        public bool UpdateMobilePaymentRecord(MobilePaymentRecord record)
        {
            return GetDALInstance<IMobilePaymentRecordDAL>().UpdateMobilePaymentRecord(record);
        }

        /// <summary>
        /// 记下交易对应的单据：单据ID → 单据类型（1 发票 2 预交金）
        /// </summary>
        public bool InsertNetPaymentVsInvoice(decimal mobPaymentId, Dictionary<decimal, int> invoices)
        {
            IMobilePaymentRecordDAL dal = GetDALInstance<IMobilePaymentRecordDAL>();
            foreach (KeyValuePair<decimal, int> invoice in invoices)
            {
                dal.InsertNetPaymentVsInvoice(mobPaymentId, invoice.Key, invoice.Value);
            }
            return true;
        }
    }
}
