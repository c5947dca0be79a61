/*
 * Lists and adds payment rows of OUT_CHARGE_PAY for one invoice.
 */
using System.Collections.Generic;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.COMM
{
    public class OutPayRecordDAL : AbstractDAL, IOutPayRecordDAL
    {
        public OutPayRecordDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public IList<OutPayRecord> SelectOutPayRecordList(decimal invoiceId)
        {
            // PAY_ID is read as AUTO_ID for the model's id, and rows come back in PAY_ID order.
            return ToList<OutPayRecord>(Query("SELECT PAY_ID AS AUTO_ID, INVOICE_ID, PAY_TYPE_ID, AMOUNT, CREATE_TIME FROM OUT_CHARGE_PAY WHERE INVOICE_ID = @p0 ORDER BY PAY_ID", invoiceId));
        }

        public bool InsertNewOutPayRecord(OutPayRecord model)
        {
            // PAY_ID is left out of the column list. Returns true when at least one row is
            // reported.
            return Execute("INSERT INTO OUT_CHARGE_PAY (INVOICE_ID, PAY_TYPE_ID, AMOUNT, CREATE_TIME) VALUES (@p0, @p1, @p2, @p3)",
                model.InvoiceId, model.PayTypeId, model.Amount, model.CreateTime) > 0;
        }
    }
}
