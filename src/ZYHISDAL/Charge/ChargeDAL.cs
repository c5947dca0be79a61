/*
 * Reads and writes inpatient bill rows (IN_BILL_RECORD) and keeps the patient's TOTAL_COSTS in
 * PAT_IN_HOSPITAL in step with them, either by adding an amount or by resumming all bills. Totals
 * for orders, doctor orders and outpatient invoice details are computed in SQL and returned as
 * decimals. Where a query reports a bill's net amount, it uses GET_AMOUNT, or AMOUNT minus
 * PREFER_AMOUNT when GET_AMOUNT is null. Comma lists of ids either go into IN (...) through IdList
 * or are matched with instr against the list wrapped in commas.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Charge
{
    public class ChargeDAL : AbstractDAL, IChargeDAL
    {
        public ChargeDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public decimal InsertInBillRecord(InBillRecord record)
        {
            // FLAG_EXEC is 1 when there is no extension data, otherwise the extension's FlagExec.
            // The value Insert returns is passed through.
            return Insert("IN_BILL_RECORD", record, "FLAG_EXEC", record.InBillRecordExtendModel == null ? 1 : record.InBillRecordExtendModel.FlagExec);
        }

        public InBillRecord SelectInBillRecordByInBillID(decimal inBillId)
        {
            return First<InBillRecord>(Query("SELECT * FROM IN_BILL_RECORD WHERE IN_BILL_ID = @p0", inBillId));
        }

        public decimal? SelectPrepayLeft(decimal patInHosId)
        {
            // Prepay minus costs, with nulls read as 0: 1000 prepaid and 250.5 spent gives 749.5.
            object left = Scalar("SELECT IFNULL(TOTAL_PREPAY, 0) - IFNULL(TOTAL_COSTS, 0) FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = @p0", patInHosId);
            // Returns null when Scalar gives null, for example for an unknown admission.
            return left == null ? (decimal?)null : Convert.ToDecimal(left);
        }

        public bool UpdatePatInHosCosts(decimal patInHosId, decimal amount)
        {
            // Adds amount to the stored total, reading a null total as 0; a negative amount lowers
            // it.
            return Execute("UPDATE PAT_IN_HOSPITAL SET TOTAL_COSTS = IFNULL(TOTAL_COSTS, 0) + @p1 WHERE PAT_IN_HOS_ID = @p0", patInHosId, amount) > 0;
        }
    

        public DataSet SelectInBillRecordByOrderIds(IList<decimal> patInHosIds, IList<decimal> inOrderIds)
        {
            // Both id lists are joined with commas and passed through IdList before going into IN.
            return Query("SELECT * FROM IN_BILL_RECORD WHERE PAT_IN_HOS_ID IN (" + IdList(StringHelper.GetStrJoinFromList(patInHosIds, ","))
                + ") AND IN_ORDER_ID IN (" + IdList(StringHelper.GetStrJoinFromList(inOrderIds, ",")) + ") ORDER BY IN_BILL_ID");
        }

        public bool UpdatePatInHosCostsByBills(decimal patInHosId)
        {
            // Replaces TOTAL_COSTS with the sum of gross AMOUNT over all the admission's bills, or
            // 0 when there are none.
            return Execute("UPDATE PAT_IN_HOSPITAL SET TOTAL_COSTS = (SELECT IFNULL(SUM(B.AMOUNT), 0) FROM IN_BILL_RECORD B WHERE B.PAT_IN_HOS_ID = @p0)"
                + " WHERE PAT_IN_HOS_ID = @p0", patInHosId) > 0;
        }

        public decimal SelectUnbilledOrderTotal(decimal patInHosId)
        {
            // Sums price times GET_QUANTITY for orders whose ORDER_STATUS is not 0 and that have
            // no bill row yet.
            return Convert.ToDecimal(Scalar("SELECT IFNULL(SUM(O.PRICE * O.GET_QUANTITY), 0) FROM IN_ORDER O WHERE O.PAT_IN_HOS_ID = @p0 AND O.ORDER_STATUS <> 0"
                + " AND NOT EXISTS (SELECT 1 FROM IN_BILL_RECORD B WHERE B.IN_ORDER_ID = O.IN_ORDER_ID)", patInHosId));
        }

        public decimal SelectInOrderTotal(decimal patInHosId, string inOrderIds)
        {
            return Convert.ToDecimal(Scalar("SELECT IFNULL(SUM(PRICE * GET_QUANTITY), 0) FROM IN_ORDER WHERE PAT_IN_HOS_ID = @p0 AND IN_ORDER_ID IN ("
                + IdList(inOrderIds) + ")", patInHosId));
        }

        public decimal SelectDocOrderTotal(decimal patInHosId, string orderMainIds)
        {
            // Counts only valid doctor orders in the listed groups, and uses QUANTITY here, not
            // GET_QUANTITY.
            return Convert.ToDecimal(Scalar("SELECT IFNULL(SUM(PRICE * QUANTITY), 0) FROM DOC_ORDER WHERE PAT_IN_HOS_ID = @p0 AND FLAG_INVALID = 0"
                + " AND ORDER_MAIN_ID IN (" + IdList(orderMainIds) + ")", patInHosId));
        }

        public DataSet SelectInvoiceDetailInfoByInvoiceDetailId(decimal invoiceDetailId)
        {
            // Adds the invoice's INVOICE_STATUS from the main table to the detail row.
            return Query("SELECT D.*, M.INVOICE_STATUS FROM OUT_CHARGE_CURE D JOIN OUT_CHARGE_MAIN M ON M.INVOICE_ID = D.INVOICE_ID"
                + " WHERE D.INVOICE_DETAIL_ID = @p0", invoiceDetailId);
        }

        public DataSet SelectInBillRecordByInOrderId(string inOrderIds)
        {
            // The list is wrapped in commas, so "12,34" becomes ",12,34," and id 3 does not match
            // inside 34. The net amount falls back to AMOUNT minus PREFER_AMOUNT: 100 - 15 = 85.
            return Query("SELECT B.IN_BILL_ID, B.IN_ORDER_ID, B.CHARGE_PRICE_ID, P.CHARGE_NAME AS CHARGE_PRICE_NAME, B.PRICE, B.QUANTITY, B.AMOUNT,"
                + " CAST(IFNULL(B.PREFER_AMOUNT, 0) AS REAL) AS PREFER_AMOUNT,"
                + " CAST(IFNULL(B.GET_AMOUNT, B.AMOUNT - IFNULL(B.PREFER_AMOUNT, 0)) AS REAL) AS GET_AMOUNT FROM IN_BILL_RECORD B LEFT JOIN CHARGE_PRICE P ON P.CHARGE_ID = B.CHARGE_PRICE_ID"
                + " WHERE instr(',' || @p0 || ',', ',' || B.IN_ORDER_ID || ',') > 0 ORDER BY B.IN_BILL_ID", inOrderIds);
        }

        public DataSet SelectInBillRecordByPatInHosId(decimal patInHosId, string beginDate, string endDate)
        {
            // An empty or null date skips its bound. date() compares whole days, so both ends are
            // inclusive.
            const string where = " WHERE B.PAT_IN_HOS_ID = @p0 AND (ifnull(@p1, '') = '' OR date(B.CREATE_TIME) >= date(@p1))"
                + " AND (ifnull(@p2, '') = '' OR date(B.CREATE_TIME) <= date(@p2))";
            const string amount = "ifnull(B.GET_AMOUNT, B.AMOUNT - ifnull(B.PREFER_AMOUNT, 0))";
            // The first table holds the net total over the same filter, rounded to 2 places, or 0
            // when no bill matches.
            DataSet ds = Query("SELECT ifnull(ROUND(SUM(" + amount + "), 2), 0) AS ALL_AMOUNT FROM IN_BILL_RECORD B" + where, patInHosId, beginDate, endDate);
            // The detail table is copied out of its own DataSet, because a DataTable can belong to
            // only one DataSet at a time.
            DataTable details = Query("SELECT B.IN_BILL_ID, B.PAT_IN_HOS_ID, B.IN_ORDER_ID, B.CHARGE_PRICE_ID, B.CHARGE_PRICE_NAME, B.PRICE, B.QUANTITY, B.AMOUNT,"
                + " B.EXEC_DEPT_ID, B.CREATE_TIME, " + amount + " AS GET_AMOUNT, I.IN_PAT_NAME, C.CHARGE_CLASS_NAME, D.DEPT_NAME AS IN_DEPT_NAME, P.SPEC,"
                + " P.MEASURE_UNIT_NAME AS UNIT_NAME, E.DEPT_NAME, H.PAT_IN_HOS_CODE, P.CHARGE_CODE, II.INVOICE_ITEM_CODE, II.INVOICE_NAME,"
                + " AI.ACCOUNT_ITEM_CODE, AI.ACCOUNT_NAME, MI.MED_REC_ITEM_CODE, MI.MED_REC_NAME, BI.BILL_ITEM_CODE, BI.BILL_NAME, FI.FINANCE_ITEM_CODE, FI.FINANCE_NAME"
                + " FROM IN_BILL_RECORD B JOIN PAT_IN_HOSPITAL H ON H.PAT_IN_HOS_ID = B.PAT_IN_HOS_ID"
                + " LEFT JOIN IN_PATS I ON I.IN_PAT_ID = H.IN_PAT_ID LEFT JOIN CHARGE_CLASS C ON C.CHARGE_CLASS_ID = H.CHARGE_CLASS_ID"
                + " LEFT JOIN DEPARTMENT D ON D.DEPT_ID = H.PAT_CLINIC_ID LEFT JOIN CHARGE_PRICE P ON P.CHARGE_ID = B.CHARGE_PRICE_ID"
                + " LEFT JOIN DEPARTMENT E ON E.DEPT_ID = B.EXEC_DEPT_ID LEFT JOIN INVOICE_ITEM II ON II.INVOICE_ITEM_ID = P.INVOICE_ITEM_ID"
                + " LEFT JOIN ACCOUNT_ITEM AI ON AI.ACCOUNT_ITEM_ID = P.ACCOUNT_ITEM_ID LEFT JOIN MED_REC_ITEM MI ON MI.MED_REC_ITEM_ID = P.MED_REC_ITEM_ID"
                + " LEFT JOIN BILL_ITEM BI ON BI.BILL_ITEM_ID = P.BILL_ITEM_ID LEFT JOIN FINANCE_ITEM FI ON FI.FINANCE_ITEM_ID = P.FINANCE_ITEM_ID" + where + " ORDER BY B.CREATE_TIME, B.IN_BILL_ID", patInHosId, beginDate, endDate).Tables[0].Copy();
            // A DataSet refuses two tables with the same name, so the copy is given the name
            // Table1 before it joins the summary.
            details.TableName = "Table1";
            ds.Tables.Add(details);
            return ds;
        }

        public decimal SelectInvoiceDetailAmount(string invoiceDetailIds)
        {
            // Sums AMOUNT over the listed detail ids in both the cure table and the medicine
            // table. Ids found in neither add 0.
            return Convert.ToDecimal(Scalar("SELECT ifnull((SELECT SUM(AMOUNT) FROM OUT_CHARGE_CURE WHERE instr(',' || @p0 || ',', ',' || INVOICE_DETAIL_ID || ',') > 0), 0)"
                + " + ifnull((SELECT SUM(AMOUNT) FROM OUT_CHARGE_MED WHERE instr(',' || @p0 || ',', ',' || INVOICE_DETAIL_ID || ',') > 0), 0)", invoiceDetailIds));
        }

        public DataSet SelectInBillRecordsToRefund(decimal patInHosId, string inOrderIds)
        {
            // Returns only bills with a positive quantity, no REFUND_ID and no refund record at
            // all. The name falls back to the price item's name, the spec to the order's spec, and
            // the unit to 0.
            return Query("SELECT B.IN_BILL_ID, B.IN_ORDER_ID, B.CHARGE_PRICE_ID, IFNULL(B.CHARGE_PRICE_NAME, P.CHARGE_NAME) AS CHARGE_PRICE_NAME,"
                + " IFNULL(P.SPEC, O.SPEC) AS SPEC, IFNULL(P.MEASURE_UNIT_ID, 0) AS CHARGE_UNIT, B.QUANTITY, B.PRICE, B.AMOUNT,"
                + " CAST(IFNULL(B.PREFER_AMOUNT, 0) AS REAL) AS PREFER_AMOUNT, CAST(IFNULL(B.GET_AMOUNT, B.AMOUNT - IFNULL(B.PREFER_AMOUNT, 0)) AS REAL) AS GET_AMOUNT,"
                + " B.EXEC_DEPT_ID, O.ORDER_DOC_ID, O.NURSE_DEPT_ID FROM IN_BILL_RECORD B JOIN IN_ORDER O ON O.IN_ORDER_ID = B.IN_ORDER_ID"
                + " LEFT JOIN CHARGE_PRICE P ON P.CHARGE_ID = B.CHARGE_PRICE_ID WHERE B.PAT_IN_HOS_ID = @p0 AND B.IN_ORDER_ID IN (" + IdList(inOrderIds) + ")"
                + " AND B.QUANTITY > 0 AND IFNULL(B.REFUND_ID, 0) <= 0 AND NOT EXISTS (SELECT 1 FROM IN_REFUND_RECORD R WHERE R.IN_BILL_ID = B.IN_BILL_ID)"
                + " ORDER BY B.IN_BILL_ID", patInHosId);
        }

        public DataSet SelectInBillQuantityByInOrderId(decimal patInHosId, string inOrderIds)
        {
            // For each order, gives the ordered GET_QUANTITY next to the summed billed quantity,
            // which is 0 when nothing is billed; for example 5 ordered and 3 billed.
            return Query("SELECT O.IN_ORDER_ID, O.GET_QUANTITY AS ORDER_QUANTITY, (SELECT IFNULL(SUM(B.QUANTITY), 0) FROM IN_BILL_RECORD B"
                + " WHERE B.IN_ORDER_ID = O.IN_ORDER_ID) AS BILL_QUANTITY FROM IN_ORDER O WHERE O.PAT_IN_HOS_ID = @p0 AND O.IN_ORDER_ID IN (" + IdList(inOrderIds) + ")",
                patInHosId);
        }

        public int UpdateFlagBarCode(int billType, string ids)
        {
            // billType 1 flags outpatient detail rows by invoice detail id; any other value flags
            // inpatient bills by in-order id.
            return billType == 1
                ? Execute("UPDATE OUT_CHARGE_CURE SET FLAG_BARCODE = 1 WHERE INVOICE_DETAIL_ID IN (" + IdList(ids) + ")")
                : Execute("UPDATE IN_BILL_RECORD SET FLAG_BARCODE = 1 WHERE IN_ORDER_ID IN (" + IdList(ids) + ")");
        }
    }
}
