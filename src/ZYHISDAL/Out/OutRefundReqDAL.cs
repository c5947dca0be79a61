/*
 * Tracks outpatient refund requests against invoice details in OUT_REFUND_REQ. Only pending
 * requests (REQ_STATUS = 1) are counted, listed, cancelled, marked refunded or moved. The methods
 * cover the request's whole path: creating it, summing what is pending, cancelling it, finding
 * details without a request, and marking requests refunded. MoveReqToInvoice lets pending requests
 * follow their details when those details are copied onto a new invoice.
 */
using System;
using System.Data;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊退费申请（OUT_REFUND_REQ）：REQ_STATUS 1 申请中、0 已取消、2 已退费
    /// </summary>
    public class OutRefundReqDAL : AbstractDAL, IRefundRequestOrderDAL
    {
        public OutRefundReqDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public decimal SelectReqQuantityByInvoiceDetailId(decimal invoiceDetailId)
        {
            // IFNULL turns "no pending request" into 0 rather than null, so the caller can
            // subtract it from a detail's quantity.
            return Convert.ToDecimal(Scalar("SELECT IFNULL(SUM(REFUND_QUANTITY), 0) FROM OUT_REFUND_REQ WHERE INVOICE_DETAIL_ID = @p0 AND REQ_STATUS = 1", invoiceDetailId));
        }

        public decimal InsertOutRefundReq(decimal invoiceDetailId, decimal outPatId, decimal cardId, decimal refundQuantity, string operatorId, string deptId, string hospitalId)
        {
            Execute("INSERT INTO OUT_REFUND_REQ (INVOICE_DETAIL_ID, OUT_PAT_ID, CARD_ID, REFUND_QUANTITY, REQ_STATUS, OPERATOR_ID, DEPT_ID, HOSPITAL_ID, REQ_TIME)"
                + " VALUES (@p0, @p1, @p2, @p3, 1, @p4, @p5, @p6, datetime('now','localtime'))", invoiceDetailId, outPatId, cardId, refundQuantity, operatorId, deptId, hospitalId);
            // last_insert_rowid reads the newest row id of the connection, so it gives the new
            // REQ_ID only if no other insert runs between these two statements.
            return Convert.ToDecimal(Scalar("SELECT last_insert_rowid()"));
        }

        public int CancelOutRefundReqByInvoiceDetailId(decimal invoiceDetailId, decimal outPatId, string operatorId)
        {
            // Only pending requests of this patient change, so a second cancel finds nothing and
            // returns 0.
            return Execute("UPDATE OUT_REFUND_REQ SET REQ_STATUS = 0, CANCEL_OPERATOR_ID = @p2, CANCEL_TIME = datetime('now','localtime')"
                + " WHERE INVOICE_DETAIL_ID = @p0 AND OUT_PAT_ID = @p1 AND REQ_STATUS = 1", invoiceDetailId, outPatId, operatorId);
        }

        /// <summary>
        /// 申请中的退费申请及其发票明细、收费项目
        /// </summary>
        private const string ReqItemsSql = "SELECT R.REQ_ID, R.REQ_ID AS AUTO_ID, R.INVOICE_DETAIL_ID, R.REFUND_QUANTITY, R.DEPT_ID, D.INVOICE_ID, D.CHARGE_ID, D.CHARGE_TYPE, P.CHARGE_NAME, M.CHARGE_TIME"
            + " FROM OUT_REFUND_REQ R JOIN OUT_CHARGE_CURE D ON D.INVOICE_DETAIL_ID = R.INVOICE_DETAIL_ID JOIN OUT_CHARGE_MAIN M ON M.INVOICE_ID = D.INVOICE_ID"
            + " LEFT JOIN CHARGE_PRICE P ON P.CHARGE_ID = D.CHARGE_ID WHERE R.REQ_STATUS = 1 AND R.OUT_PAT_ID = @p0";

        public DataSet SelectReqByInvoiceDetailIds(decimal outPatId, string invoiceDetailIds, string deptId)
        {
            // A deptId that is null or empty skips the department check. The detail ids use the
            // comma-wrapped match, so "8,12" finds 12 but not 1.
            return Query("SELECT REQ_ID, INVOICE_DETAIL_ID, REFUND_QUANTITY FROM OUT_REFUND_REQ WHERE OUT_PAT_ID = @p0 AND REQ_STATUS = 1"
                + " AND instr(',' || @p1 || ',', ',' || INVOICE_DETAIL_ID || ',') > 0 AND (IFNULL(@p2, '') = '' OR DEPT_ID = @p2) ORDER BY REQ_ID",
                outPatId, invoiceDetailIds, deptId);
        }

        public DataSet SelectReqItems(decimal outPatId, decimal cardId)
        {
            // ReqItemsSql already ends with an AND-ready WHERE on @p0, and this appends the card
            // filter as @p1. Its inner joins leave out requests whose detail has no
            // OUT_CHARGE_CURE row or invoice header. REQ_ID is returned a second time as AUTO_ID.
            return Query(ReqItemsSql + " AND R.CARD_ID = @p1 ORDER BY R.REQ_ID", outPatId, cardId);
        }

        public DataSet SelectReqItemsByIds(decimal outPatId, string reqIds)
        {
            return Query(ReqItemsSql + " AND instr(',' || @p1 || ',', ',' || R.REQ_ID || ',') > 0 ORDER BY R.REQ_ID", outPatId, reqIds);
        }

        public int UpdateReqRefunded(string reqIds, string operatorId, DateTime refundTime)
        {
            // The REQ_STATUS = 1 condition means requests that are cancelled or already refunded
            // are never touched. A repeated call updates nothing.
            return Execute("UPDATE OUT_REFUND_REQ SET REQ_STATUS = 2, REFUND_OPERATOR_ID = @p1, REFUND_TIME = @p2"
                + " WHERE REQ_STATUS = 1 AND instr(',' || @p0 || ',', ',' || REQ_ID || ',') > 0", reqIds, operatorId, refundTime);
        }

        public System.Collections.Generic.IList<decimal> SelectDetailIdsWithoutReq(decimal outPatId, string invoiceDetailIds, bool onlyCardPaid)
        {
            System.Collections.Generic.List<decimal> ids = new System.Collections.Generic.List<decimal>();
            // Keeps the listed details of the patient that have no pending request. When
            // onlyCardPaid is false (compared as 0), the payment condition is skipped. When it is
            // true, the invoice must also have a payment with PAY_TYPE_ID 2.
            foreach (DataRow row in Query("SELECT D.INVOICE_DETAIL_ID FROM OUT_CHARGE_CURE D WHERE D.OUT_PAT_ID = @p0 AND instr(',' || @p1 || ',', ',' || D.INVOICE_DETAIL_ID || ',') > 0"
                + " AND NOT EXISTS (SELECT 1 FROM OUT_REFUND_REQ R WHERE R.INVOICE_DETAIL_ID = D.INVOICE_DETAIL_ID AND R.REQ_STATUS = 1)"
                + " AND (@p2 = 0 OR EXISTS (SELECT 1 FROM OUT_CHARGE_PAY Y WHERE Y.INVOICE_ID = D.INVOICE_ID AND Y.PAY_TYPE_ID = 2)) ORDER BY D.INVOICE_DETAIL_ID",
                outPatId, invoiceDetailIds, onlyCardPaid).Tables[0].Rows)
            {
                ids.Add(Convert.ToDecimal(row[0]));
            }
            return ids;
        }

        public int MoveReqToInvoice(decimal newInvoiceId)
        {
            // Each pending request whose detail was copied onto the new invoice is pointed at the
            // copy, matched through OLD_INVOICE_DETAIL_ID. If detail 501 reappears as 880 on
            // invoice 77 with OLD_INVOICE_DETAIL_ID 501, its request moves from 501 to 880.
            return Execute("UPDATE OUT_REFUND_REQ SET INVOICE_DETAIL_ID = (SELECT N.INVOICE_DETAIL_ID FROM OUT_CHARGE_CURE N"
                + " WHERE N.INVOICE_ID = @p0 AND N.OLD_INVOICE_DETAIL_ID = OUT_REFUND_REQ.INVOICE_DETAIL_ID)"
                + " WHERE REQ_STATUS = 1 AND INVOICE_DETAIL_ID IN (SELECT OLD_INVOICE_DETAIL_ID FROM OUT_CHARGE_CURE WHERE INVOICE_ID = @p0)", newInvoiceId);
        }
    }
}
