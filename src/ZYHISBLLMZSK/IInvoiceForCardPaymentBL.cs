using System.Data;

namespace ZYHISBLLMZSK
{
    /// <summary>
    /// 卡支付的发票
    /// </summary>
    public interface IInvoiceForCardPaymentBL
    {
        /// <summary>
        /// 发票的明细（收费项目、数量、金额）
        /// </summary>
        DataSet GetInvoiceDetailsForCardPayment(decimal invoiceId, string flag);
    }
}
