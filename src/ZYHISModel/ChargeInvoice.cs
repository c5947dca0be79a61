/*
 * Describes one invoice item that a charge price item refers to through InvoiceItemId. It has the
 * same code, flag, order and type fields as the other classification items, plus printing and
 * division settings.
 */
namespace ZYHISModel
{
    /// <summary>
    /// 计价的发票项目（表 INVOICE_ITEM）
    /// </summary>
    public class ChargeInvoice
    {
        public string InvoiceItemId { get; set; }

        public string InvoiceName { get; set; }

        public string InvoiceItemCode { get; set; }

        public string InputCode { get; set; }

        public string FullCode { get; set; }

        public bool IsInvalid { get; set; }

        public int OrderNo { get; set; }

        public int ItemType { get; set; }

        /// <summary>
        /// Print types are kept separately for outpatient and inpatient use, both as strings.
        /// </summary>
        public string OutPrintType { get; set; }

        public string InPrintType { get; set; }

        public string OutDivisionType { get; set; }

        public string DivisionGroupNo { get; set; }

        public bool IsPrintItem { get; set; }
    }
}
