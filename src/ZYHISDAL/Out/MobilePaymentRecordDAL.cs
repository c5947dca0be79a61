/*
 * Stores mobile payment records and ties each payment to invoices through NET_PAYMENT_VS_INVOICE.
 * A payment row is inserted, then updated by MOB_PAYMENT_ID, and link rows are added per invoice.
 * The queries read back through those links to find which invoice details are already covered by a
 * status-1 payment. They also total the amount refunded against a trade number through records
 * that point back to it via RELATION_TRADE_NO_HIS.
 */
using System.Data;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    public class MobilePaymentRecordDAL : AbstractDAL, IMobilePaymentRecordDAL
    {
        public MobilePaymentRecordDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet SelectSucceededByTradeNoHis(string tradeNoHis)
        {
            return Query("SELECT * FROM MOBILE_PAYMENT_RECORD WHERE TRADE_NO_HIS = @p0 AND TRADE_STATUS = 1", tradeNoHis);
        }

        public decimal InsertMobilePaymentRecord(MobilePaymentRecord record)
        {
            return Insert("MOBILE_PAYMENT_RECORD", record);
        }

        public bool UpdateMobilePaymentRecord(MobilePaymentRecord record)
        {
            return Update("MOBILE_PAYMENT_RECORD", record, "MOB_PAYMENT_ID");
        }

        public bool InsertNetPaymentVsInvoice(decimal mobPaymentId, decimal invoiceId, int invoiceType)
        {
            return Execute("INSERT INTO NET_PAYMENT_VS_INVOICE (MOB_PAYMENT_ID, INVOICE_ID, INVOICE_TYPE) VALUES (@p0, @p1, @p2)", mobPaymentId, invoiceId, invoiceType) > 0;
        }

        public System.Collections.Generic.IList<string> SelectPaidInvoiceDetailIds(string invoiceDetailIds)
        {
            System.Collections.Generic.List<string> ids = new System.Collections.Generic.List<string>();
            // Keeps only the listed detail IDs whose invoice has a link row of INVOICE_TYPE 1 to a
            // payment with TRADE_STATUS 1. IDs come back as text in ascending order, and the input
            // list must be comma-separated without spaces.
            foreach (DataRow row in Query("SELECT D.INVOICE_DETAIL_ID FROM OUT_CHARGE_CURE D WHERE instr(',' || @p0 || ',', ',' || D.INVOICE_DETAIL_ID || ',') > 0"
                + " AND EXISTS (SELECT 1 FROM NET_PAYMENT_VS_INVOICE V JOIN MOBILE_PAYMENT_RECORD P ON P.MOB_PAYMENT_ID = V.MOB_PAYMENT_ID"
                + " WHERE V.INVOICE_ID = D.INVOICE_ID AND V.INVOICE_TYPE = 1 AND P.TRADE_STATUS = 1) ORDER BY D.INVOICE_DETAIL_ID", invoiceDetailIds).Tables[0].Rows)
            {
                ids.Add(row[0].ToString());
            }
            return ids;
        }

        public MobilePaymentRecord SelectMobilePaymentRecord(string tradeNoHis)
        {
            // Matches records of any status; when several share the trade number, the one with the
            // highest MOB_PAYMENT_ID comes first.
            return First<MobilePaymentRecord>(Query("SELECT * FROM MOBILE_PAYMENT_RECORD WHERE TRADE_NO_HIS = @p0 ORDER BY MOB_PAYMENT_ID DESC", tradeNoHis));
        }

        public decimal SelectRefundedAmount(string tradeNoHis)
        {
            // Adds up the TRADE_TYPE 2, status-1 records whose RELATION_TRADE_NO_HIS points back
            // to this trade. For example, two such records of 10 and 5 give 15, and none gives 0.
            return System.Convert.ToDecimal(Scalar("SELECT IFNULL(SUM(TRADE_AMOUNT), 0) FROM MOBILE_PAYMENT_RECORD WHERE RELATION_TRADE_NO_HIS = @p0"
                + " AND TRADE_TYPE = 2 AND TRADE_STATUS = 1", tradeNoHis));
        }

        public DataSet SelectNetPaymentVsInvoice(decimal mobPaymentId)
        {
            return Query("SELECT INVOICE_ID, INVOICE_TYPE FROM NET_PAYMENT_VS_INVOICE WHERE MOB_PAYMENT_ID = @p0 ORDER BY AUTO_ID", mobPaymentId);
        }
    }
}
