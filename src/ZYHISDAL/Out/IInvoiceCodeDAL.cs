using System.Data;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊发票号与发票整合日志（INVOICE_ID_LOG）
    /// </summary>
    public interface IInvoiceCodeDAL
    {
        /// <summary>
        /// 发票明细（ID 逗号分隔）整合后对应的新明细：INVOICE_DETAIL_ID、INVOICE_DETAIL_ID_NEW
        /// </summary>
        DataSet SelectInvoiceIdLog(string invoiceDetailIds);
    }
}
