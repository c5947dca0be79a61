using System;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊退费申请（OUT_REFUND_REQ）：REQ_STATUS 1 申请中、0 已取消、2 已退费
    /// </summary>
    public class OutRefundReqDAL : AbstractDAL, IOutRefundReqDAL
    {
        public OutRefundReqDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public decimal SelectReqQuantityByInvoiceDetailId(decimal invoiceDetailId)
        {
            return Convert.ToDecimal(Scalar("SELECT IFNULL(SUM(REFUND_QUANTITY), 0) FROM OUT_REFUND_REQ WHERE INVOICE_DETAIL_ID = @p0 AND REQ_STATUS = 1", invoiceDetailId));
        }

        public decimal InsertOutRefundReq(decimal invoiceDetailId, decimal outPatId, decimal cardId, decimal refundQuantity, string operatorId, string deptId, string hospitalId)
        {
            Execute("INSERT INTO OUT_REFUND_REQ (INVOICE_DETAIL_ID, OUT_PAT_ID, CARD_ID, REFUND_QUANTITY, REQ_STATUS, OPERATOR_ID, DEPT_ID, HOSPITAL_ID, REQ_TIME)"
                + " VALUES (@p0, @p1, @p2, @p3, 1, @p4, @p5, @p6, datetime('now','localtime'))", invoiceDetailId, outPatId, cardId, refundQuantity, operatorId, deptId, hospitalId);
            return Convert.ToDecimal(Scalar("SELECT last_insert_rowid()"));
        }

        public int CancelOutRefundReqByInvoiceDetailId(decimal invoiceDetailId, decimal outPatId, string operatorId)
        {
            return Execute("UPDATE OUT_REFUND_REQ SET REQ_STATUS = 0, CANCEL_OPERATOR_ID = @p2, CANCEL_TIME = datetime('now','localtime')"
                + " WHERE INVOICE_DETAIL_ID = @p0 AND OUT_PAT_ID = @p1 AND REQ_STATUS = 1", invoiceDetailId, outPatId, operatorId);
        }
    }
}
