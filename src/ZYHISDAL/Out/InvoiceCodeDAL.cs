/*
 * Looks up invoice detail ID remappings logged in INVOICE_ID_LOG.
 */
using System.Data;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊发票号与发票整合日志（INVOICE_ID_LOG）
    /// </summary>
    public class InvoiceCodeDAL : AbstractDAL, IInvoiceCodeDAL
    {
        public InvoiceCodeDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet SelectInvoiceIdLog(string invoiceDetailIds)
        {
            // Wrapping both sides in commas matches whole IDs only: list "7,15" becomes ",7,15,",
            // which contains ",15," but not ",1,". Entries must have no spaces after the commas,
            // and rows come back in log order.
            return Query("SELECT INVOICE_DETAIL_ID, INVOICE_DETAIL_ID_NEW FROM INVOICE_ID_LOG"
                + " WHERE instr(',' || @p0 || ',', ',' || INVOICE_DETAIL_ID || ',') > 0 ORDER BY AUTO_ID", invoiceDetailIds);
        }
    }
}
