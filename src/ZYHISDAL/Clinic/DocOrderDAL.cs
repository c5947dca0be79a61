/*
 * Reads and writes doctor orders in DOC_ORDER and their DOC_ORDER_EXTEND rows using SQLite SQL
 * (IFNULL, date(), datetime('now','localtime'), INSERT OR IGNORE). Each method builds one or two
 * statements and runs them through the inherited Query, Scalar, Execute, Insert, First and ToList
 * helpers. Values go as positional @p0, @p1… arguments in call order, while comma-separated ID
 * strings are spliced into IN (...) through IdList. Orders are grouped by ORDER_MAIN_ID, and most
 * filters skip rows with FLAG_INVALID set. SignDocOrders moves status 9 to 1, UpdateDocOrderBack
 * returns rows to 9, and the copy methods work on status-1 rows not yet copy-signed or
 * copy-stopped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Clinic
{
    public class DocOrderDAL : AbstractDAL, IDocOrderDAL
    {
        public DocOrderDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        /// <summary>
        /// IFNULL makes an admission with no orders yield 0; for example, sort numbers 1, 2 and 5
        /// yield 5.
        /// </summary>
        public int SelectMaxOrderNo(decimal patInHosId, decimal inPatId)
        {
            return Convert.ToInt32(Scalar("SELECT IFNULL(MAX(SORT_NO), 0) FROM DOC_ORDER WHERE PAT_IN_HOS_ID = @p0 AND IN_PAT_ID = @p1", patInHosId, inPatId));
        }

        public IDictionary<string, string> SelectOrderDict(decimal orderId)
        {
            // The left join keeps an item whose class is missing, leaving ORDER_CLASS_NAME empty
            // instead of dropping the row.
            DataSet ds = Query("SELECT D.EXE_DEPT_ID, D.ORDER_CLASS AS ORDER_CLASS_ID, C.ORDER_CLASS_NAME, D.ORDERS_NAME, D.ORDER_TYPE, D.PRICE, D.FLAG_ST"
                + " FROM DICT_ORDERS D LEFT JOIN ORDER_CLASS C ON C.ORDER_CLASS_ID = D.ORDER_CLASS WHERE D.ORDER_ID = @p0", orderId);
            // An unknown ORDER_ID throws instead of returning an empty dictionary.
            if (ds.Tables[0].Rows.Count == 0)
            {
                throw new Exception("医嘱项目" + orderId + "不存在！");
            }
            DataRow row = ds.Tables[0].Rows[0];
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // Copies each selected column of the first row by its alias (ORDER_CLASS_ID, not
            // ORDER_CLASS). NULL values become empty strings through Convert.ToString.
            foreach (DataColumn column in ds.Tables[0].Columns)
            {
                dict[column.ColumnName] = Convert.ToString(row[column]);
            }
            return dict;
        }

        public bool InsertDocOrder(DocOrder docOrder)
        {
            return Insert("DOC_ORDER", docOrder) > 0;
        }

        public DocOrder SelectDocOrderById(decimal docOrderId)
        {
            return First<DocOrder>(Query("SELECT * FROM DOC_ORDER WHERE DOC_ORDER_ID = @p0", docOrderId));
        }

        public DataSet SelectDocOrderByOrderProp(string orderMainIds, decimal patInHosId, decimal orderProp)
        {
            // The admission filter excludes listed main-order IDs that belong to another
            // admission.
            return Query("SELECT * FROM DOC_ORDER WHERE PAT_IN_HOS_ID = @p0 AND ORDER_PROP = @p1 AND FLAG_INVALID = 0 AND ORDER_MAIN_ID IN ("
                + IdList(orderMainIds) + ") ORDER BY SORT_NO", patInHosId, orderProp);
        }

        public DataTable SelectUnsignedDocOrders(decimal patInHosId, int orderType)
        {
            // Returns distinct main-order IDs rather than rows, so a group with several lines
            // appears once. These are the status-9 rows that SignDocOrders moves to 1.
            return Query("SELECT DISTINCT ORDER_MAIN_ID FROM DOC_ORDER WHERE PAT_IN_HOS_ID = @p0 AND ORDER_TYPE = @p1 AND ORDER_STATUS = 9 AND FLAG_INVALID = 0",
                patInHosId, orderType).Tables[0];
        }

        public int SignDocOrders(string orderMainIds, int orderType, decimal patInHosId, string docId, string deptId)
        {
            // A negative orderType signs the listed main orders. Otherwise orderMainIds is
            // ignored, and every status-9 order of that type for the admission is signed;
            // orderType is passed as @p3 in both cases.
            string filter = orderType < 0 ? "ORDER_MAIN_ID IN (" + IdList(orderMainIds) + ")" : "ORDER_TYPE = @p3";
            // Only valid rows still at status 9 change, so signing already-signed orders again
            // updates nothing.
            return Execute("UPDATE DOC_ORDER SET ORDER_STATUS = 1, SIGN_DOC_ID1 = @p1, SIGN_DEPT_ID1 = @p2"
                + " WHERE PAT_IN_HOS_ID = @p0 AND ORDER_STATUS = 9 AND FLAG_INVALID = 0 AND " + filter, patInHosId, docId, deptId, orderType);
        }

        public int DeleteDocOrders(string orderMainIds, decimal patInHosId, bool isInvalid)
        {
            string where = " WHERE PAT_IN_HOS_ID = @p0 AND ORDER_MAIN_ID IN (" + IdList(orderMainIds) + ")";
            // When isInvalid is true, the rows are kept and marked invalid with status 0;
            // otherwise they are physically removed.
            if (isInvalid)
            {
                return Execute("UPDATE DOC_ORDER SET ORDER_STATUS = 0, FLAG_INVALID = 1" + where, patInHosId);
            }
            // Extension rows are deleted first, while the subquery can still find their
            // DOC_ORDER_IDs; deleting the orders first would leave the extension rows unmatched.
            Execute("DELETE FROM DOC_ORDER_EXTEND WHERE DOC_ORDER_ID IN (SELECT DOC_ORDER_ID FROM DOC_ORDER" + where + ")", patInHosId);
            return Execute("DELETE FROM DOC_ORDER" + where, patInHosId);
        }

        public int StopDocOrders(string orderMainIds, decimal patInHosId, DateTime stopTime, string docId, string deptId, bool cancel)
        {
            string where = " WHERE PAT_IN_HOS_ID = @p0 AND FLAG_INVALID = 0 AND ORDER_MAIN_ID IN (" + IdList(orderMainIds) + ")";
            // Cancel touches only rows currently stopped (STOP_TYPE 1). It clears the stopping
            // doctor and department but leaves STOP_TIME as it was.
            if (cancel)
            {
                return Execute("UPDATE DOC_ORDER SET STOP_TYPE = 0, STOP_DOC_ID = '', STOP_DEPT_ID = ''" + where + " AND STOP_TYPE = 1", patInHosId);
            }
            // Stopping stores both the given stopTime and the database's local clock in
            // STOP_TIME_SYS. STOP_TYPE is not checked, so stopping an order that is already
            // stopped overwrites its stop data.
            return Execute("UPDATE DOC_ORDER SET STOP_TYPE = 1, STOP_TIME = @p1, STOP_TIME_SYS = datetime('now','localtime'), STOP_DOC_ID = @p2, STOP_DEPT_ID = @p3"
                + where, patInHosId, stopTime, docId, deptId);
        }

        public DataTable SelectSingleOrder(string orderMainId, decimal patInHosId)
        {
            // Despite the singular name, orderMainId goes through IdList, so a comma-separated
            // list works. CHARGE_TYPE, FLAG_NETWORKING_ITEM and FLAG_SPARE_COMPUTE come from DRUG
            // when ORDER_PROP is 1 and from DICT_ORDERS otherwise, defaulting to 0.
            // FLAG_NETWORKING_UPLOAD is true when there is no extension row or its upload type is
            // 1.
            string sql = "SELECT O.*, O.PRICE AS PRICE_FLOAT, O.QUANTITY AS QUANTITY_FLOAT, O.DOSAGE AS DOSAGE_FLOAT, U.USAGE_NAME, F.FREQUENCY_NAME,"
                + " D.AMOUNT_PER_PACKAGE, D.DOSE_PER_UNIT, D.DRUG_REIMBURSE, S.RESULT_NAME, S.FLAG_OK,"
                + " CASE WHEN O.ORDER_PROP = 1 THEN IFNULL(D.CHARGE_TYPE, 0) ELSE IFNULL(T.ORDER_TYPE, 0) END AS CHARGE_TYPE,"
                + " CASE WHEN O.ORDER_PROP = 1 THEN IFNULL(D.FLAG_NETWORKING_ITEM, 0) ELSE IFNULL(T.FLAG_NETWORKING_ITEM, 0) END AS FLAG_NETWORKING_ITEM,"
                + " CASE WHEN O.ORDER_PROP = 1 THEN IFNULL(D.FLAG_SPARE_COMPUTE, 0) ELSE IFNULL(T.FLAG_SPARE_COMPUTE, 0) END AS FLAG_SPARE_COMPUTE,"
                + " IFNULL(E.NET_WORKING_UP_LOAD_TYPE, 1) = 1 AS FLAG_NETWORKING_UPLOAD"
                + " FROM DOC_ORDER O LEFT JOIN USAGES U ON U.USAGE_ID = O.USAGE_ID LEFT JOIN FREQUENCIES F ON F.FREQUENCY_ID = O.FREQUENCY_ID"
                + " LEFT JOIN DRUG D ON D.DRUG_ID = O.DRUG_ID LEFT JOIN DICT_ORDERS T ON T.ORDER_ID = O.ORDER_ID"
                + " LEFT JOIN SKIN_TEST_RESULT S ON S.DOC_ORDER_ID = O.DOC_ORDER_ID LEFT JOIN DOC_ORDER_EXTEND E ON E.DOC_ORDER_ID = O.DOC_ORDER_ID"
                + " WHERE O.PAT_IN_HOS_ID = @p0 AND O.ORDER_MAIN_ID IN (" + IdList(orderMainId) + ") ORDER BY O.SORT_NO, O.ORDER_NO";
            return Query(sql, patInHosId).Tables[0];
        }

        public int SelectTodayOrderCount(decimal patInHosId, decimal orderId, decimal babyId, DateTime today)
        {
            // date() drops the time of day, so inserts at 08:00 and 23:59 on the same day as today
            // both count.
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM DOC_ORDER WHERE PAT_IN_HOS_ID = @p0 AND ORDER_ID = @p1 AND BABY_ID = @p2"
                + " AND FLAG_INVALID = 0 AND date(INSERT_TIME) = date(@p3)", patInHosId, orderId, babyId, today));
        }

        public int SelectSpecialOrderCount(decimal patInHosId, string orderSpecials, decimal? babyId)
        {
            // A null babyId counts orders for mother and babies alike, and a positive value counts
            // that baby's orders. Zero or a negative value counts rows whose BABY_ID is NULL or
            // not positive, so -1 and NULL both count as the mother's. In the null case -1 is
            // still passed as @p1, but the SQL does not use it.
            string baby = babyId == null ? "" : babyId > 0 ? " AND BABY_ID = @p1" : " AND IFNULL(BABY_ID, -1) <= 0";
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM DOC_ORDER WHERE PAT_IN_HOS_ID = @p0 AND FLAG_INVALID = 0 AND ORDER_SPECIAL IN ("
                + IdList(orderSpecials) + ")" + baby, patInHosId, babyId ?? -1));
        }

        public int DeleteDocOrdersByIds(string docOrderIds)
        {
            // Extension rows are removed before the orders they belong to; both statements use the
            // same ID list.
            Execute("DELETE FROM DOC_ORDER_EXTEND WHERE DOC_ORDER_ID IN (" + IdList(docOrderIds) + ")");
            return Execute("DELETE FROM DOC_ORDER WHERE DOC_ORDER_ID IN (" + IdList(docOrderIds) + ")");
        }

        public DataSet SelectNotCopyDocOrder(string patInHosIds)
        {
            // Returns signed (status 1), valid, not yet copy-signed orders for several admissions,
            // grouped by main order.
            return Query("SELECT * FROM DOC_ORDER WHERE PAT_IN_HOS_ID IN (" + IdList(patInHosIds) + ") AND ORDER_STATUS = 1 AND FLAG_INVALID = 0"
                + " AND FLAG_COPY_SIGN = 0 ORDER BY ORDER_MAIN_ID, DOC_ORDER_ID");
        }

        public DataSet SelectInPatForCopyDocOrder(string wardId)
        {
            // Lists in-hospital (PAT_IN_STATUS 1) patients of the ward who have at least one order
            // matching the SelectNotCopyDocOrder filter. A missing bed, sex or diagnosis leaves
            // those columns null.
            return Query("SELECT P.PAT_IN_HOS_ID, P.PAT_IN_HOS_CODE, B.BED_NO, I.IN_PAT_NAME, S.SEX_NAME, P.PAT_AGE, G.DIAGNOSIS_NAME AS MAIN_DIAG_NAME,"
                + " P.PAT_IN_TIME FROM PAT_IN_HOSPITAL P JOIN IN_PATS I ON I.IN_PAT_ID = P.IN_PAT_ID LEFT JOIN BED B ON B.BED_ID = P.BED_ID"
                + " LEFT JOIN SEX S ON S.SEX_ID = I.SEX LEFT JOIN DIAGNOSIS G ON G.DIAGNOSIS_ID = P.PAT_MAIN_DIAGNOSE_ID"
                + " WHERE P.PAT_WARD_ID = @p0 AND P.PAT_IN_STATUS = 1 AND EXISTS (SELECT 1 FROM DOC_ORDER D WHERE D.PAT_IN_HOS_ID = P.PAT_IN_HOS_ID"
                + " AND D.ORDER_STATUS = 1 AND D.FLAG_INVALID = 0 AND D.FLAG_COPY_SIGN = 0) ORDER BY B.BED_NO", wardId);
        }

        public DataTable SelectDocOrderForCopy(string orderMainIds, string relationOrderMainIds)
        {
            // FLAG_DERIVE is 1 when RELATION_ORDER_MAIN_ID points to a different main order.
            // DERIVE_TYPE, DISPENSE_ID, ORDER_ORDER_TYPE and FLAG_NETWORKING_ITEM are constants,
            // and SPEED doubles as SPEED_END. A null or empty relationOrderMainIds drops the OR
            // clause, so only the listed main orders are read.
            return Query("SELECT D.PAT_IN_HOS_ID, D.IN_PAT_ID, D.ORDER_MAIN_ID, D.ORDER_STATUS, D.BABY_ID, D.ORDER_ID, D.DOC_ORDER_ID, D.DOSAGE_UNIT,"
                + " D.DRUG_SPEC_ID, D.DURATION_INTERVAL_TIMESPAN_ID, D.EXE_DEPT_ID, D.QUANTITY, D.PACKAGE_UNIT_NAME, D.FLAG_CONTINUED,"
                + " CASE WHEN IFNULL(D.RELATION_ORDER_MAIN_ID, -1) > 0 AND D.RELATION_ORDER_MAIN_ID <> D.ORDER_MAIN_ID THEN 1 ELSE 0 END AS FLAG_DERIVE,"
                + " 0 AS DERIVE_TYPE, D.FLAG_NONCOM, D.FLAG_STATUS2, D.FLAG_STATUS4, D.FLAG_STATUS5, D.FLAG_TAKEMED, D.MEMO, D.ORDER_CLASS_ID, D.ORDER_CLASS_NAME,"
                + " D.ORDER_DEPT_ID, D.ORDER_DOC_ID, D.ORDER_SHOW, D.ORDER_NO, D.ORDER_PROP, D.ORDER_SOURCE, D.ORDER_SPECIAL, D.ORDER_TEXT, D.ORDER_TYPE,"
                + " D.PRICE, D.RELATION_ORDER_MAIN_ID, D.SPEC, D.SPECIAL_STATUS, D.SPECIAL_TYPE, D.SPEED, D.SPEED AS SPEED_END, D.SPEED_TEXT, D.STOP_DEPT_ID,"
                + " D.STOP_DOC_ID, D.DRUG_CHARGE_TYPE, D.SELF_BURDEN_RATIO, D.ORDER_PROP AS MAIN_ORDER_PROP, D.PAIRS, D.USAGE_ID, D.DOSAGE, D.FREQUENCY_ID,"
                + " -1 AS DISPENSE_ID, D.SKIN_TEST_TYPE_ID, D.SKIN_TEST, -1 AS ORDER_ORDER_TYPE, 0 AS FLAG_NETWORKING_ITEM,"
                + " IFNULL(E.NET_WORKING_UP_LOAD_TYPE, 1) = 1 AS FLAG_NETWORKING_UPLOAD, D.FLAG_ADD, D.INSERT_TIME FROM DOC_ORDER D"
                + " LEFT JOIN DOC_ORDER_EXTEND E ON E.DOC_ORDER_ID = D.DOC_ORDER_ID WHERE D.FLAG_INVALID = 0 AND (D.ORDER_MAIN_ID IN (" + IdList(orderMainIds) + ")"
                + (string.IsNullOrEmpty(relationOrderMainIds) ? "" : " OR D.RELATION_ORDER_MAIN_ID IN (" + IdList(relationOrderMainIds) + ")")
                + ") ORDER BY D.PAT_IN_HOS_ID, D.ORDER_MAIN_ID, D.DOC_ORDER_ID").Tables[0];
        }

        public bool UpdateDocOrderCopySign(decimal docOrderId, string nurseId, DateTime copyTime)
        {
            // @p1 and @p2 follow argument order (nurse, then time), not their order in the SQL
            // text.
            return Execute("UPDATE DOC_ORDER SET FLAG_COPY_SIGN = 1, COPY_SIGN_TIME = @p2, NURSE_SIGN_ID = @p1 WHERE DOC_ORDER_ID = @p0",
                docOrderId, nurseId, copyTime) > 0;
        }

        public int UpdateDocOrderCopyStop(string docOrderIds, string nurseId, string nurseDeptId, DateTime copyTime)
        {
            string ids = IdList(docOrderIds);
            // This statement must run before the DOC_ORDER update below. It copies stop doctor,
            // department and time into IN_ORDER only for stopped rows still at FLAG_COPY_STOP 0,
            // and once the next statement sets that flag to 1 this filter matches nothing.
            Execute("UPDATE IN_ORDER SET STOP_DOC_ID = (SELECT D.STOP_DOC_ID FROM DOC_ORDER D WHERE D.DOC_ORDER_ID = IN_ORDER.DOC_ORDER_ID),"
                + " STOP_DEPT_ID = (SELECT D.STOP_DEPT_ID FROM DOC_ORDER D WHERE D.DOC_ORDER_ID = IN_ORDER.DOC_ORDER_ID),"
                + " STOP_TIME = (SELECT D.STOP_TIME FROM DOC_ORDER D WHERE D.DOC_ORDER_ID = IN_ORDER.DOC_ORDER_ID), STOP_NURSE_ID = @p0,"
                + " STOP_NURSE_DEPT_ID = @p1, NURSE_STOP_TIME = @p2, NURSE_STOP_TIME_SYS = @p2 WHERE DOC_ORDER_ID IN (SELECT DOC_ORDER_ID FROM DOC_ORDER"
                + " WHERE DOC_ORDER_ID IN (" + ids + ") AND STOP_TYPE = 1 AND FLAG_COPY_STOP = 0)", nurseId, nurseDeptId, copyTime);
            // Flags the same stopped, not yet copied rows, so calling again changes nothing.
            // nurseDeptId is written only to IN_ORDER.
            return Execute("UPDATE DOC_ORDER SET FLAG_COPY_STOP = 1, COPY_STOP_TIME = @p1, NURSE_STOP_ID = @p0 WHERE DOC_ORDER_ID IN (" + ids + ")"
                + " AND STOP_TYPE = 1 AND FLAG_COPY_STOP = 0", nurseId, copyTime);
        }

        public int UpdateDocOrderBack(string orderMainIds, string statusList, int backStatus, string memo)
        {
            // Returns orders to status 9 with a back status and memo. Only valid orders in the
            // listed statuses that have not been copy-signed are affected.
            return Execute("UPDATE DOC_ORDER SET ORDER_STATUS = 9, BACK_STATUS = @p0, MEMO2 = @p1 WHERE ORDER_MAIN_ID IN (" + IdList(orderMainIds) + ")"
                + " AND ORDER_STATUS IN (" + IdList(statusList) + ") AND FLAG_COPY_SIGN = 0 AND FLAG_INVALID = 0", backStatus, memo);
        }

        public DataSet SelectDocOrderByStatus(int orderStatus, decimal patInHosId, string flagInvalid, int orderType)
        {
            // An orderType of 1 or 2 filters by ORDER_TYPE; any other value, such as 0, returns
            // orders of every type.
            return Query("SELECT * FROM DOC_ORDER WHERE ORDER_STATUS = @p0 AND PAT_IN_HOS_ID = @p1 AND FLAG_INVALID = @p2 AND (@p3 NOT IN (1, 2) OR ORDER_TYPE = @p3)"
                + " ORDER BY DOC_ORDER_ID", orderStatus, patInHosId, flagInvalid, orderType);
        }

        public int UpdateOrderBillSign(decimal patInHosId, string orderMainId, string signId, DateTime signTime)
        {
            // Stamps every row of the main order with no status or validity filter.
            return Execute("UPDATE DOC_ORDER SET ORDER_BILL_SIGN_ID = @p2, ORDER_BILL_SIGN_TIME = @p3 WHERE PAT_IN_HOS_ID = @p0 AND ORDER_MAIN_ID = @p1",
                patInHosId, orderMainId, signId, signTime);
        }

        public IList<DocOrder> SelectDocOrdersByOrderMainIds(string orderMainIds, int orderStatus)
        {
            // A negative orderStatus turns off the status filter.
            return ToList<DocOrder>(Query("SELECT * FROM DOC_ORDER WHERE ORDER_MAIN_ID IN (" + IdList(orderMainIds) + ") AND (@p0 < 0 OR ORDER_STATUS = @p0)"
                + " ORDER BY ORDER_MAIN_ID, DOC_ORDER_ID", orderStatus));
        }

        public int UpdateDocOrderExeCheck(string orderMainId, string operatorId, DateTime checkTime)
        {
            // Creates a bare extension row for each line of the group so that the UPDATE below
            // reaches every line. Lines that already have one are skipped only where a uniqueness
            // constraint on DOC_ORDER_ID makes the insert conflict.
            Execute("INSERT OR IGNORE INTO DOC_ORDER_EXTEND (DOC_ORDER_ID) SELECT DOC_ORDER_ID FROM DOC_ORDER WHERE ORDER_MAIN_ID = @p0", orderMainId);
            return Execute("UPDATE DOC_ORDER_EXTEND SET EXE_CHECK_OPERATOR_ID = @p1, EXE_CHECK_TIME = @p2 WHERE DOC_ORDER_ID IN"
                + " (SELECT DOC_ORDER_ID FROM DOC_ORDER WHERE ORDER_MAIN_ID = @p0)", orderMainId, operatorId, checkTime);
        }
    }
}
