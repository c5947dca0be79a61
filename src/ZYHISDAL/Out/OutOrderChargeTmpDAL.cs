/*
 * Keeps the pending outpatient charge lines of a patient in OUT_ORDER_CHARGE_TMP, from their
 * insertion until they are settled or discarded. The same table answers several needs: detailed,
 * grouped and summed views for the charging screens, plus lookups by patient, order, row id or
 * comma-separated id lists. IS_INVALID and TRADE_ID carry a line's state. UpdateTradeId binds a
 * line to a trade and hides it from every query that filters on IS_INVALID = 0. RestoreByTradeId
 * brings the line back, and DeleteByTradeId removes it. Queries by row id, by order id list, by
 * autoIds and by a free condition ignore IS_INVALID.
 */
using System.Collections.Generic;
using System.Data;
using ZYHISModel;
using ZYUtilTools;
using System.Data;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊临时收费（OUT_ORDER_CHARGE_TMP）
    /// </summary>
    public class OutOrderChargeTmpDAL : AbstractDAL, IOutOrderChargeTmpDAL
    {
        public OutOrderChargeTmpDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public decimal InsertOutOrderChargeTmp(OutOrderChargeTmp chargeTmp)
        {
            // Returns Insert's numeric result unchanged, whereas the bool-returning inserts
            // elsewhere only test it for > 0.
            return Insert("OUT_ORDER_CHARGE_TMP", chargeTmp);
        }

        public IList<OutOrderChargeTmp> SelectOutOrderChargeTmpsByPatId(decimal patId, decimal id1)
        {
            // Narrows the patient's valid lines to one ID1 value. The one-argument overload
            // further down returns all of the patient's valid lines.
            return ToList<OutOrderChargeTmp>(Query("SELECT * FROM OUT_ORDER_CHARGE_TMP WHERE PAT_ID = @p0 AND ID1 = @p1 AND IS_INVALID = 0 ORDER BY AUTO_ID", patId, id1));
        }

        public OutOrderChargeTmp SelectOutOrderChargeTmpById(decimal autoId)
        {
            return First<OutOrderChargeTmp>(Query("SELECT * FROM OUT_ORDER_CHARGE_TMP WHERE AUTO_ID = @p0", autoId));
        }

        public bool DeleteOutOrderChargeTmpById(decimal autoId)
        {
            return Execute("DELETE FROM OUT_ORDER_CHARGE_TMP WHERE AUTO_ID = @p0", autoId) > 0;
        }

        public bool DeleteOutOrderChargeTmpsByPatId(decimal patId, string id1, string hospitalId)
        {
            // Removes the patient's lines for one ID1 and hospital whatever their IS_INVALID or
            // TRADE_ID, so lines already bound to a trade go too. It returns false when nothing
            // matched.
            return Execute("DELETE FROM OUT_ORDER_CHARGE_TMP WHERE PAT_ID = @p0 AND ID1 = @p1 AND HOSPITAL_ID = @p2", patId, id1, hospitalId) > 0;
        }

        public bool DeleteOutOrderChargeTmpsByPatId_ByAutoId(decimal patId, string autoIds, string hospitalId)
        {
            // Parameters are bound by position, so @p2 is hospitalId even though it appears before
            // @p1 in the text. The instr test wraps both the list and the id in commas: autoIds
            // "3,15" becomes ",3,15,", which contains ",15," but not ",1,". The list must have no
            // spaces, because "3, 15" would never match ",15,".
            return Execute("DELETE FROM OUT_ORDER_CHARGE_TMP WHERE PAT_ID = @p0 AND HOSPITAL_ID = @p2"
                + " AND instr(',' || @p1 || ',', ',' || AUTO_ID || ',') > 0", patId, autoIds, hospitalId) > 0;
        }

        public IList<OutOrderChargeTmp> SelectOutOrderChargeTmpsByOrderIds(string orderIds)
        {
            // Uses the same comma-wrapped instr match as above, on ORDER_ID.
            return ToList<OutOrderChargeTmp>(Query("SELECT * FROM OUT_ORDER_CHARGE_TMP WHERE instr(',' || @p0 || ',', ',' || ORDER_ID || ',') > 0 ORDER BY AUTO_ID", orderIds));
        }

        public DataSet SelectOutOrderChargeTmpDs(string autoIds, string presCode)
        {
            // An empty presCode makes "@p1 = ''" true, so every prescription in the id list is
            // returned. Any other value keeps only that PRES_CODE.
            return Query("SELECT * FROM OUT_ORDER_CHARGE_TMP WHERE instr(',' || @p0 || ',', ',' || AUTO_ID || ',') > 0 AND (@p1 = '' OR PRES_CODE = @p1)"
                + " ORDER BY AUTO_ID", autoIds, presCode);
        }

        public DataSet SelectOutOrderChargeTempForGarneVel(decimal patId)
        {
            // Returns one row per valid line, with the charge code and name from CHARGE_PRICE and
            // the executing department's name. The left joins keep a line even when no price or
            // department row exists, leaving those columns null.
            return Query("SELECT T.AUTO_ID, T.PRES_CODE, T.CHARGE_ID, P.CHARGE_CODE, P.CHARGE_NAME, T.CHARGE_TYPE, T.SPEC, T.UNIT, T.PRICE, T.QUANTITY, T.AMOUNT, T.PREFERENTIAL_AMOUNT,"
                + " T.GET_AMOUNT, T.DOC_SYS_ID, T.BILL_DEPT_ID, T.EXE_DEPT_ID, D.DEPT_NAME, T.REGISTER_ID, T.CREATE_TIME FROM OUT_ORDER_CHARGE_TMP T"
                + " LEFT JOIN CHARGE_PRICE P ON P.CHARGE_ID = T.CHARGE_ID LEFT JOIN DEPARTMENT D ON D.DEPT_ID = T.EXE_DEPT_ID"
                + " WHERE T.PAT_ID = @p0 AND T.IS_INVALID = 0 ORDER BY T.PRES_CODE, T.AUTO_ID", patId);
        }

        public DataSet SelectOutOrderChargeTempForGarneVelByDoc(decimal patId)
        {
            // Totals the patient's valid lines per billing department and doctor. The ID column
            // joins the two values with "_", so department 12 and doctor 7 give "12_7".
            // CREATE_TIME is the earliest line in the group.
            return Query("SELECT T.BILL_DEPT_ID || '_' || T.DOC_SYS_ID AS ID, T.DOC_SYS_ID, U.UESR_NAME, T.BILL_DEPT_ID, D.DEPT_NAME, MIN(T.CREATE_TIME) AS CREATE_TIME,"
                + " SUM(T.AMOUNT) AS AMOUNT, SUM(T.PREFERENTIAL_AMOUNT) AS PREFERENTIAL_AMOUNT, SUM(T.GET_AMOUNT) AS GET_AMOUNT"
                + " FROM OUT_ORDER_CHARGE_TMP T LEFT JOIN USERS_SYS S ON S.USER_SYS_ID = T.DOC_SYS_ID LEFT JOIN USERS U ON U.USER_ID = S.USER_ID"
                + " LEFT JOIN DEPARTMENT D ON D.DEPT_ID = T.BILL_DEPT_ID WHERE T.PAT_ID = @p0 AND T.IS_INVALID = 0"
                + " GROUP BY T.DOC_SYS_ID, U.UESR_NAME, T.BILL_DEPT_ID, D.DEPT_NAME ORDER BY T.BILL_DEPT_ID, T.DOC_SYS_ID", patId);
        }

        public DataSet SelectOutOrderChargeTempCollectChargeInvoice(decimal patId)
        {
            // Groups the valid lines by prescription, invoice item name (reached through
            // CHARGE_PRICE to INVOICE_ITEM), billing and executing department, and doctor. Each
            // group reports its line count, its amount totals and its earliest create time.
            return Query("SELECT T.PRES_CODE, I.INVOICE_NAME, T.BILL_DEPT_ID, B.DEPT_NAME AS BILL_DEPT_NAME, T.EXE_DEPT_ID, E.DEPT_NAME AS EXE_DEPT_NAME, T.DOC_SYS_ID,"
                + " U.UESR_NAME AS DOC_NAME, MIN(T.CREATE_TIME) AS CREATE_TIME, COUNT(*) AS ITEM_COUNT, SUM(T.AMOUNT) AS AMOUNT, SUM(T.GET_AMOUNT) AS GET_AMOUNT"
                + " FROM OUT_ORDER_CHARGE_TMP T LEFT JOIN CHARGE_PRICE P ON P.CHARGE_ID = T.CHARGE_ID LEFT JOIN INVOICE_ITEM I ON I.INVOICE_ITEM_ID = P.INVOICE_ITEM_ID"
                + " LEFT JOIN DEPARTMENT B ON B.DEPT_ID = T.BILL_DEPT_ID LEFT JOIN DEPARTMENT E ON E.DEPT_ID = T.EXE_DEPT_ID"
                + " LEFT JOIN USERS_SYS S ON S.USER_SYS_ID = T.DOC_SYS_ID LEFT JOIN USERS U ON U.USER_ID = S.USER_ID WHERE T.PAT_ID = @p0 AND T.IS_INVALID = 0"
                + " GROUP BY T.PRES_CODE, I.INVOICE_NAME, T.BILL_DEPT_ID, B.DEPT_NAME, T.EXE_DEPT_ID, E.DEPT_NAME, T.DOC_SYS_ID, U.UESR_NAME ORDER BY T.PRES_CODE, I.INVOICE_NAME", patId);
        }

        public IList<OutOrderChargeTmp> SelectOutOrderChargeTmpsByPatId(decimal patId)
        {
            return ToList<OutOrderChargeTmp>(Query("SELECT * FROM OUT_ORDER_CHARGE_TMP WHERE PAT_ID = @p0 AND IS_INVALID = 0 ORDER BY AUTO_ID", patId));
        }

        public bool UpdateInvoiceId(decimal autoId, decimal invoiceId)
        {
            return Execute("UPDATE OUT_ORDER_CHARGE_TMP SET INVOICE_ID = @p1 WHERE AUTO_ID = @p0", autoId, invoiceId) > 0;
        }

        public bool UpdateTradeId(decimal autoId, decimal tradeId)
        {
            // Setting IS_INVALID = 1 together with the trade id takes the line out of the
            // valid-only queries until RestoreByTradeId or DeleteByTradeId handles that trade.
            return Execute("UPDATE OUT_ORDER_CHARGE_TMP SET TRADE_ID = @p1, IS_INVALID = 1 WHERE AUTO_ID = @p0", autoId, tradeId) > 0;
        }

        public bool RestoreByTradeId(decimal tradeId)
        {
            // Undoes UpdateTradeId for every line of the trade: TRADE_ID goes back to -1 and the
            // lines become valid again.
            return Execute("UPDATE OUT_ORDER_CHARGE_TMP SET TRADE_ID = -1, IS_INVALID = 0 WHERE TRADE_ID = @p0", tradeId) > 0;
        }

        public bool DeleteByTradeId(decimal tradeId)
        {
            return Execute("DELETE FROM OUT_ORDER_CHARGE_TMP WHERE TRADE_ID = @p0", tradeId) > 0;
        }

        public DataSet SelectOutOrderChargeTemp(decimal patId)
        {
            // CHARGE_ID points into DRUG_PRICE when CHARGE_TYPE is below 100 and into CHARGE_PRICE
            // otherwise, so the CASE picks the name from the matching table. A line of type 5
            // shows the drug name, and one of type 120 shows the charge-price name.
            return Query("SELECT T.INVOICE_ID, U.UESR_NAME, D.DEPT_NAME, T.AUTO_ID, T.AMOUNT,"
                + " CASE WHEN T.CHARGE_TYPE < 100 THEN DP.CHARGE_NAME ELSE P.CHARGE_NAME END AS CHARGE_NAME, T.PRICE, T.QUANTITY, E.DEPT_NAME AS EXE_DEPT_NAME, T.DOSE_UNIT"
                + " FROM OUT_ORDER_CHARGE_TMP T LEFT JOIN CHARGE_PRICE P ON P.CHARGE_ID = T.CHARGE_ID LEFT JOIN DRUG_PRICE DP ON DP.DRUG_PRICE_ID = T.CHARGE_ID"
                + " LEFT JOIN USERS_SYS S ON S.USER_SYS_ID = T.DOC_SYS_ID LEFT JOIN USERS U ON U.USER_ID = S.USER_ID"
                + " LEFT JOIN DEPARTMENT D ON D.DEPT_ID = T.BILL_DEPT_ID LEFT JOIN DEPARTMENT E ON E.DEPT_ID = T.EXE_DEPT_ID"
                + " WHERE T.PAT_ID = @p0 AND T.IS_INVALID = 0 ORDER BY T.INVOICE_ID, T.AUTO_ID", patId);
        }

        public IList<OutOrderChargeTmp> SelectModelList(string where)
        {
            // The caller's text becomes the whole WHERE condition. The regex first shortens
            // three-part dotted names to their last part, so "a.b.PAT_ID = 5" becomes "PAT_ID =
            // 5". Two-part names such as "T.PAT_ID" are left as they are.
            return ToList<OutOrderChargeTmp>(Query("SELECT * FROM OUT_ORDER_CHARGE_TMP WHERE "
                + System.Text.RegularExpressions.Regex.Replace(where, @"\b[A-Za-z_]\w*\.[A-Za-z_]\w*\.([A-Za-z_]\w*)", "$1") + " ORDER BY AUTO_ID"));
        }

        public DataSet SelectAdditionalCharges(int additionalType, string hospitalId)
        {
            // The inner join drops additional charges that have no CHARGE_PRICE row. A charge
            // whose HOSPITAL_ID is null or empty applies to every hospital, and any other value
            // must equal hospitalId.
            return Query("SELECT A.CHARGE_ID, A.QUANTITY, P.PRICE, P.CHARGE_TYPE, P.EXE_DEPT_ID FROM ADDITIONAL_CHARGE A JOIN CHARGE_PRICE P ON P.CHARGE_ID = A.CHARGE_ID"
                + " WHERE A.ADDITIONAL_TYPE = @p0 AND A.FLAG_INVALID = 0 AND (IFNULL(A.HOSPITAL_ID, '') = '' OR A.HOSPITAL_ID = @p1) ORDER BY A.AUTO_ID", additionalType, hospitalId);
        }

        public bool UpdateOrderId(decimal autoId, decimal orderId)
        {
            return Execute("UPDATE OUT_ORDER_CHARGE_TMP SET ORDER_ID = @p1 WHERE AUTO_ID = @p0", autoId, orderId) > 0;
        }

        public DataSet SelectOutOrderChargeTmpDsByPatId(decimal patId, int chargeClassId)
        {
            // A chargeClassId of -1 turns off the class filter. Any other value keeps only that
            // CHARGE_CLASS_ID.
            return Query("SELECT * FROM OUT_ORDER_CHARGE_TMP WHERE PAT_ID = @p0 AND IS_INVALID = 0 AND (@p1 = -1 OR CHARGE_CLASS_ID = @p1) ORDER BY AUTO_ID",
                patId, chargeClassId);
        }

        public int ExecChangePharmacySql(string sql, decimal patId, int workStationId, string casherId)
        {
            // Runs the caller's statement with patId, workStationId and casherId bound to @p0, @p1
            // and @p2 in that order. It returns Execute's result as is.
            return Execute(sql, patId, workStationId, casherId);
        }

        public IList<OutOrderChargeTmp> SelectOutOrderChargeTmpsByOrderId(decimal orderId)
        {
            return ToList<OutOrderChargeTmp>(Query("SELECT * FROM OUT_ORDER_CHARGE_TMP WHERE ORDER_ID = @p0 AND IS_INVALID = 0 ORDER BY AUTO_ID", orderId));
        }
    }
}
