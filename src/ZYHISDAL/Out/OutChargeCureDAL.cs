/*
 * Writes and queries outpatient invoice details in OUT_CHARGE_CURE. Some statements also touch
 * OUT_CHARGE_MED, OUT_CHARGE_MAIN, OUT_CHARGE_PAY and LAB_OUT_CHARGE_CURE. Detail IDs arrive as
 * comma-separated text, matched either by a wrapped-comma instr test or inlined through IdList. A
 * detail inserted with OLD_INVOICE_DETAIL_ID links back to an earlier detail, and
 * SelectRefundedAmount sums over those links. Deleting details first takes their amounts off the
 * invoice and its PAY_TYPE_ID 2 payment, then removes the rows.
 */
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊发票明细（OUT_CHARGE_CURE）
    /// </summary>
    public class OutChargeCureDAL : AbstractDAL, IOutChargeCureDAL
    {
        public OutChargeCureDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public decimal InsertOutChargeCure(OutChargeCure outChargeCure)
        {
            return Insert("OUT_CHARGE_CURE", outChargeCure);
        }

        public bool UpdateFlagExecByInvoiceDetailIds(string invoiceDetailIds, bool flagExec)
        {
            // instr with commas on both sides matches whole IDs only, so the list must have no
            // spaces after the commas.
            return Execute("UPDATE OUT_CHARGE_CURE SET FLAG_EXEC = @p1 WHERE instr(',' || @p0 || ',', ',' || INVOICE_DETAIL_ID || ',') > 0",
                invoiceDetailIds, flagExec) > 0;
        }

        public System.Collections.Generic.IList<OutChargeCure> SelectOutChargeCuresByInvoiceId(decimal invoiceId)
        {
            return ToList<OutChargeCure>(Query("SELECT * FROM OUT_CHARGE_CURE WHERE INVOICE_ID = @p0 ORDER BY INVOICE_DETAIL_ID", invoiceId));
        }

        public bool UpdateFlagExecByInvoiceId(decimal invoiceId)
        {
            // Only details whose ID1 is 11 are flagged.
            return Execute("UPDATE OUT_CHARGE_CURE SET FLAG_EXEC = 1 WHERE INVOICE_ID = @p0 AND ID1 = 11", invoiceId) > 0;
        }

        public OutChargeCure SelectOutChargeCureById(decimal invoiceDetailId)
        {
            return First<OutChargeCure>(Query("SELECT * FROM OUT_CHARGE_CURE WHERE INVOICE_DETAIL_ID = @p0", invoiceDetailId));
        }

        public System.Data.DataSet SelectInvoiceViewMain(decimal invoiceDetailId)
        {
            // The LEFT JOIN keeps a detail that has no invoice row and gives it an empty
            // INVOICE_CODE.
            return Query("SELECT D.INVOICE_DETAIL_ID, D.INVOICE_ID, IFNULL(M.INVOICE_CODE, '') AS INVOICE_CODE FROM OUT_CHARGE_CURE D"
                + " LEFT JOIN OUT_CHARGE_MAIN M ON M.INVOICE_ID = D.INVOICE_ID WHERE D.INVOICE_DETAIL_ID = @p0", invoiceDetailId);
        }

        public System.Data.DataSet SelectInvoiceDetailIds(decimal invoiceId)
        {
            // UNION ALL keeps duplicate IDs from both tables, and the result has no ORDER BY.
            return Query("SELECT INVOICE_DETAIL_ID FROM OUT_CHARGE_CURE WHERE INVOICE_ID = @p0 UNION ALL SELECT INVOICE_DETAIL_ID FROM OUT_CHARGE_MED WHERE INVOICE_ID = @p0",
                invoiceId);
        }

        public bool DeleteOutChargeCures(string invoiceDetailIds)
        {
            string where = " WHERE INVOICE_DETAIL_ID IN (" + IdList(invoiceDetailIds) + ")";
            // Each invoice's totals drop by the sum of its deleted details; for example, AMOUNT
            // 100 with deleted details of 30 and 20 becomes 50. This update and the pay update
            // both read the detail rows, so the DELETE has to run last.
            Execute("UPDATE OUT_CHARGE_MAIN SET AMOUNT = AMOUNT - (SELECT SUM(D.AMOUNT) FROM OUT_CHARGE_CURE D" + where + " AND D.INVOICE_ID = OUT_CHARGE_MAIN.INVOICE_ID),"
                + " PREFERENTIAL_AMOUNT = PREFERENTIAL_AMOUNT - (SELECT SUM(D.PREFERENTIAL_AMOUNT) FROM OUT_CHARGE_CURE D" + where + " AND D.INVOICE_ID = OUT_CHARGE_MAIN.INVOICE_ID),"
                + " MED_INSURANCE_AMOUNT = MED_INSURANCE_AMOUNT - (SELECT SUM(D.MED_INSURANCE_AMOUNT) FROM OUT_CHARGE_CURE D" + where + " AND D.INVOICE_ID = OUT_CHARGE_MAIN.INVOICE_ID),"
                + " GET_AMOUNT = GET_AMOUNT - (SELECT SUM(D.GET_AMOUNT) FROM OUT_CHARGE_CURE D" + where + " AND D.INVOICE_ID = OUT_CHARGE_MAIN.INVOICE_ID)"
                + " WHERE INVOICE_ID IN (SELECT INVOICE_ID FROM OUT_CHARGE_CURE" + where + ")");
            // Only the pay row with PAY_TYPE_ID 2 loses the deleted details' GET_AMOUNT sum.
            Execute("UPDATE OUT_CHARGE_PAY SET AMOUNT = AMOUNT - (SELECT SUM(D.GET_AMOUNT) FROM OUT_CHARGE_CURE D" + where + " AND D.INVOICE_ID = OUT_CHARGE_PAY.INVOICE_ID)"
                + " WHERE PAY_TYPE_ID = 2 AND INVOICE_ID IN (SELECT INVOICE_ID FROM OUT_CHARGE_CURE" + where + ")");
            // The result reflects only the delete, not the two updates above.
            return Execute("DELETE FROM OUT_CHARGE_CURE" + where) > 0;
        }

        public bool UpdateFlagExecForOutChargeExe(string invoiceDetailIds)
        {
            string where = " SET FLAG_EXEC = 1 WHERE INVOICE_DETAIL_ID IN (" + IdList(invoiceDetailIds) + ")";
            // Both tables are updated because + runs both statements; true means either one
            // changed a row.
            return Execute("UPDATE OUT_CHARGE_CURE" + where) + Execute("UPDATE OUT_CHARGE_MED" + where) > 0;
        }

        public decimal SelectRefundedAmount(string oldInvoiceDetailIds)
        {
            // Sums the GET_AMOUNT of details that point back to the listed originals and flips the
            // sign. For example, linked rows summing to -30 give 30, and none gives 0.
            return -System.Convert.ToDecimal(Scalar("SELECT IFNULL(SUM(GET_AMOUNT), 0) FROM OUT_CHARGE_CURE"
                + " WHERE instr(',' || @p0 || ',', ',' || OLD_INVOICE_DETAIL_ID || ',') > 0", oldInvoiceDetailIds));
        }

        public decimal InsertOutChargeCure(OutChargeCure outChargeCure, decimal oldInvoiceDetailId)
        {
            return Insert("OUT_CHARGE_CURE", outChargeCure, "OLD_INVOICE_DETAIL_ID", oldInvoiceDetailId);
        }

        public bool UpdateFlagExec(string invoiceDetailIds, bool flagExec, string exeDeptId, string executorId, System.DateTime execTime)
        {
            // A null executorId keeps the existing operator and time. A null exeDeptId drops the
            // department filter.
            return Execute("UPDATE OUT_CHARGE_CURE SET FLAG_EXEC = @p1, EXEC_OPERATOR_ID = IFNULL(@p3, EXEC_OPERATOR_ID), EXEC_TIME = CASE WHEN @p3 IS NULL THEN EXEC_TIME ELSE @p4 END"
                + " WHERE instr(',' || @p0 || ',', ',' || INVOICE_DETAIL_ID || ',') > 0 AND (@p2 IS NULL OR EXE_DEPT_ID = @p2)",
                invoiceDetailIds, flagExec, exeDeptId, executorId, execTime) > 0;
        }

        public bool InsertLabOutChargeCure(decimal invoiceDetailId)
        {
            // Copies the detail only when its charge has FLAG_LAB = 1. OR IGNORE skips a row that
            // would break a uniqueness constraint, and the method then returns false.
            return Execute("INSERT OR IGNORE INTO LAB_OUT_CHARGE_CURE (INVOICE_DETAIL_ID, INVOICE_ID, OUT_PAT_ID, ORDER_ID, CHARGE_ID, QUANTITY, AMOUNT, EXE_DEPT_ID, CREATE_TIME)"
                + " SELECT D.INVOICE_DETAIL_ID, D.INVOICE_ID, D.OUT_PAT_ID, D.ORDER_ID, D.CHARGE_ID, D.QUANTITY, D.AMOUNT, D.EXE_DEPT_ID, D.CREATE_TIME"
                + " FROM OUT_CHARGE_CURE D JOIN CHARGE_PRICE P ON P.CHARGE_ID = D.CHARGE_ID WHERE D.INVOICE_DETAIL_ID = @p0 AND P.FLAG_LAB = 1", invoiceDetailId) > 0;
        }

        public bool UpdateFlagCanRefund(string invoiceDetailIds, int status)
        {
            return Execute("UPDATE OUT_CHARGE_CURE SET FLAG_CAN_REFUND = @p0 WHERE INVOICE_DETAIL_ID IN (" + IdList(invoiceDetailIds) + ")", status) > 0;
        }
    }
}
