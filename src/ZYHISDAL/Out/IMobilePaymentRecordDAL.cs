using System.Data;
using ZYHISModel;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 移动支付交易记录（表 MOBILE_PAYMENT_RECORD）及其对应单据（表 NET_PAYMENT_VS_INVOICE）
    /// </summary>
    public interface IMobilePaymentRecordDAL
    {
        /// <summary>
        /// 院内交易号的成功交易（TRADE_STATUS 1）
        /// </summary>
        DataSet SelectSucceededByTradeNoHis(string tradeNoHis);

        /// <summary>
        /// 写入交易记录，返回其ID
        /// </summary>
        decimal InsertMobilePaymentRecord(MobilePaymentRecord record);

        bool UpdateMobilePaymentRecord(MobilePaymentRecord record);

        /// <summary>
        /// 单据类型：1 发票 2 预交金
        /// </summary>
        bool InsertNetPaymentVsInvoice(decimal mobPaymentId, decimal invoiceId, int invoiceType);

        /// <summary>
        /// 发票明细（ID 逗号分隔）中所在发票由成功的移动支付交易收费的
        /// </summary>
        System.Collections.Generic.IList<string> SelectPaidInvoiceDetailIds(string invoiceDetailIds);

        /// <summary>
        /// 院内交易号的交易记录（有多条时取最新的），没有时为 null
        /// </summary>
        MobilePaymentRecord SelectMobilePaymentRecord(string tradeNoHis);

        /// <summary>
        /// 交易已成功退款的金额合计（退款记录 TRADE_TYPE 2、TRADE_STATUS 1）
        /// </summary>
        decimal SelectRefundedAmount(string tradeNoHis);

        /// <summary>
        /// 交易对应的单据：INVOICE_ID、INVOICE_TYPE
        /// </summary>
        DataSet SelectNetPaymentVsInvoice(decimal mobPaymentId);
    }
}
