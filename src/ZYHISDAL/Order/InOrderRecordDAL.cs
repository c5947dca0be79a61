/*
 * Reads and updates execution records for inpatient orders. Both queries build their SELECT
 * through Select(), which fills three nurse-name subqueries into RecordSql. They then append the
 * OrderFilter conditions and their own filters, and finish with OrderBySql. Single values become
 * positional @pN parameters through Arg and travel in a list to Query, while comma-separated ID
 * lists are spliced into the SQL text through IdList. UpdateExecStatus changes the mobile
 * execution fields, selecting rows either by record IDs or by patient, orders and time slot.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZYUtilTools;

namespace ZYHISDAL.Order
{
    /// <summary>
    /// 医嘱执行记录（表 IN_ORDER_EXEC_RECORD）
    /// </summary>
    public class InOrderRecordDAL : AbstractDAL, IInOrderRecordDAL
    {
        /// <summary>
        /// The {0}–{2} placeholders are filled by Select. WHERE 1 = 1 lets every later filter start
        /// with AND. UNIT_DEPT_ID falls back to the ward ID and NURSE_DEPT_NAME to the ward name
        /// when the ward has no unit department.
        /// </summary>
        private const string RecordSql = "SELECT R.AUTO_ID, R.PAT_IN_HOS_ID, R.HOW_TIMES, strftime('%H:%M', R.FREQUENCY_TIME) AS FREQUENCIES_TIMES,"
            + " R.FREQUENCY_TIME, R.EXEC_STATUS, R.MOBILE_EXEC_STATUS, R.MOBILE_EXEC_NURSE_ID, R.MOBILE_EXEC_TIME, R.MOBILE_END_TIME,"
            + " O.IN_ORDER_ID, O.ORDER_MAIN_ID, O.BABY_ID, O.ORDER_NAME, O.SPEC, O.DOSAGE, O.DOSAGE_UNIT,"
            + " O.GET_QUANTITY, O.GET_UNIT, O.ORDER_TYPE, O.ORDER_PROP, IFNULL(O.ORDER_SPECIAL, 0) AS ORDER_SPECIAL,"
            + " O.INSERT_TIME, O.ORDER_STATUS, O.FLAG_DERIVE, O.FLAG_STATUS4, O.STOP_TIME, O.NURSE_STOP_TIME, O.FREQUENCY_ID, O.USAGE_ID,"
            + " F.FREQUENCY_NAME, U.USAGE_NAME, U.USAGE_CLASS_ID AS PARENT_USAGE_ID, C.USAGE_CLASS_NAME,"
            + " P.PAT_IN_HOS_CODE, P.PAT_IN_TIME, P.PAT_AGE, I.IN_PAT_NAME, B.BED_NO, S.SEX_NAME, D.DIAGNOSIS_NAME AS MAIN_DIAG_NAME,"
            + " IFNULL(W.UNIT_DEPT_ID, P.PAT_WARD_ID) AS UNIT_DEPT_ID, IFNULL(N.DEPT_NAME, W.WARD_NAME) AS NURSE_DEPT_NAME,"
            + " {0} AS MOBILE_EXEC_NURSE, {1} AS MOBILE_END_NURSE, {2} AS STOP_NURSE"
            + " FROM IN_ORDER_EXEC_RECORD R JOIN IN_ORDER O ON O.IN_ORDER_ID = R.IN_ORDER_ID"
            + " JOIN PAT_IN_HOSPITAL P ON P.PAT_IN_HOS_ID = R.PAT_IN_HOS_ID LEFT JOIN IN_PATS I ON I.IN_PAT_ID = P.IN_PAT_ID"
            + " LEFT JOIN BED B ON B.BED_ID = P.BED_ID LEFT JOIN SEX S ON S.SEX_ID = I.SEX LEFT JOIN DIAGNOSIS D ON D.DIAGNOSIS_ID = P.PAT_MAIN_DIAGNOSE_ID"
            + " LEFT JOIN WARD W ON W.WARD_ID = P.PAT_WARD_ID LEFT JOIN DEPARTMENT N ON N.DEPT_ID = W.UNIT_DEPT_ID"
            + " LEFT JOIN FREQUENCIES F ON F.FREQUENCY_ID = O.FREQUENCY_ID LEFT JOIN USAGES U ON U.USAGE_ID = O.USAGE_ID"
            + " LEFT JOIN USAGE_CLASS C ON C.USAGE_CLASS_ID = U.USAGE_CLASS_ID"
            + " LEFT JOIN PAT_IN_HOS_EXTENDED E ON E.PAT_IN_HOS_ID = P.PAT_IN_HOS_ID WHERE 1 = 1";

        /// <summary>
        /// Rows are grouped by bed, then patient and time slot. Within a slot, ORDER_MAIN_ID keeps
        /// the members of one main order together.
        /// </summary>
        private const string OrderBySql = " ORDER BY B.BED_ORDER_NO, B.BED_NO, R.PAT_IN_HOS_ID, R.FREQUENCY_TIME, O.ORDER_MAIN_ID, O.IN_ORDER_ID";

        public InOrderRecordDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        /// <summary>
        /// Empty strings, -1 and false are the "no filter" defaults. Each supplied filter adds one
        /// AND clause.
        /// </summary>
        public DataSet SelectExecRecords(string wardId = "", decimal patInHosId = -1, decimal orderMainId = -1, string day = "", string frequencyTime = "",
            bool onlyNotExec = false, string usageClassId = "", string isLis = "", string isPacs = "", string usageIds = "", string frequencyIds = "",
            string bedIds = "", string onlyDocOrder = "", int orderType = -1, bool withTodayOut = false, string today = "")
        {
            // Parameter numbers follow the order of the Arg calls. For example, with a ward,
            // patient and day given, they become @p0, @p1 and @p2.
            List<object> args = new List<object>();
            string sql = Select() + OrderFilter(usageClassId, isLis, isPacs, usageIds, frequencyIds, onlyDocOrder);
            if (!string.IsNullOrEmpty(wardId))
            {
                // Only in-hospital patients (status 1) are kept. With withTodayOut, status-2
                // patients whose leave time falls on the same date as today are kept too; today
                // then takes the next parameter after wardId.
                sql += " AND P.PAT_WARD_ID = " + Arg(args, wardId) + " AND (P.PAT_IN_STATUS = 1"
                    + (withTodayOut ? " OR (P.PAT_IN_STATUS = 2 AND date(E.PAT_LEAVE_ORDER_LEAVE_TIME) = date(" + Arg(args, today) + "))" : "") + ")";
            }
            // Only positive IDs filter, so the -1 default is skipped.
            if (patInHosId > 0)
            {
                sql += " AND R.PAT_IN_HOS_ID = " + Arg(args, patInHosId);
            }
            if (orderMainId > 0)
            {
                sql += " AND O.ORDER_MAIN_ID = " + Arg(args, orderMainId);
            }
            if (!string.IsNullOrEmpty(day))
            {
                sql += " AND date(R.FREQUENCY_TIME) = date(" + Arg(args, day) + ")";
            }
            if (!string.IsNullOrEmpty(frequencyTime))
            {
                sql += " AND strftime('%H:%M', R.FREQUENCY_TIME) = " + Arg(args, frequencyTime);
            }
            // Not executed means EXEC_STATUS is outside 25/26, the mobile status is still 0 and
            // the order status is not 9.
            if (onlyNotExec)
            {
                sql += " AND R.EXEC_STATUS NOT IN (25, 26) AND R.MOBILE_EXEC_STATUS = 0 AND O.ORDER_STATUS <> 9";
            }
            if (!string.IsNullOrEmpty(bedIds))
            {
                sql += " AND P.BED_ID IN (" + IdList(bedIds) + ")";
            }
            if (orderType > 0)
            {
                sql += " AND O.ORDER_TYPE = " + Arg(args, orderType);
            }
            return Query(sql + OrderBySql, args.ToArray());
        }

        public DataSet SelectExecRecordsForRate(string wardId, string usageClassId, string isLis, string isPacs, string startDate, string endDate,
            string execStatus, string onlyDocOrder)
        {
            // startDate and endDate are added before any Arg call so they match the hard-coded @p0
            // and @p1 below. A wardId then becomes @p2.
            List<object> args = new List<object> { startDate, endDate };
            string sql = Select() + OrderFilter(usageClassId, isLis, isPacs, "", "", onlyDocOrder)
                + " AND date(R.FREQUENCY_TIME) BETWEEN date(@p0) AND date(@p1)";
            if (!string.IsNullOrEmpty(wardId))
            {
                sql += " AND P.PAT_WARD_ID = " + Arg(args, wardId);
            }
            if (!string.IsNullOrEmpty(execStatus))
            {
                // Mobile status 1 maps to 25, 2 to 26 and anything else to 0, so execStatus is
                // given in EXEC_STATUS codes. For example, "25" matches records with mobile status
                // 1, and "0" matches records not yet started.
                sql += " AND (CASE R.MOBILE_EXEC_STATUS WHEN 1 THEN 25 WHEN 2 THEN 26 ELSE 0 END) IN (" + IdList(execStatus) + ")";
            }
            return Query(sql + OrderBySql, args.ToArray());
        }

        public int UpdateExecStatus(string autoIds, decimal patInHosId, string inOrderIds, string day, string frequencyTime,
            int status, bool autoEnd, string userSysId, DateTime time)
        {
            string set;
            if (status == 0)
            {
                // Status 0 resets the record, clearing both the execution and end nurse and time.
                set = "MOBILE_EXEC_STATUS = 0, MOBILE_EXEC_NURSE_ID = NULL, MOBILE_EXEC_TIME = NULL, MOBILE_END_NURSE_ID = NULL, MOBILE_END_TIME = NULL";
            }
            else if (status == 1)
            {
                // With autoEnd the status is written as 2, and the end nurse and time get the same
                // values as the execution ones.
                set = "MOBILE_EXEC_STATUS = " + (autoEnd ? "2" : "1") + ", MOBILE_EXEC_NURSE_ID = @p0, MOBILE_EXEC_TIME = @p1"
                    + (autoEnd ? ", MOBILE_END_NURSE_ID = @p0, MOBILE_END_TIME = @p1" : "");
            }
            else
            {
                // Any other status is written as given and only records the end nurse and time.
                set = "MOBILE_EXEC_STATUS = " + status + ", MOBILE_END_NURSE_ID = @p0, MOBILE_END_TIME = @p1";
            }
            // autoIds takes precedence. Otherwise rows are matched by patient, order IDs and day,
            // and by time slot only when frequencyTime is non-empty. A null frequencyTime is
            // turned into "" so that @p4 = '' matches every slot.
            string where = !string.IsNullOrEmpty(autoIds) ? " WHERE AUTO_ID IN (" + IdList(autoIds) + ")"
                : " WHERE PAT_IN_HOS_ID = @p2 AND IN_ORDER_ID IN (" + IdList(inOrderIds) + ") AND date(FREQUENCY_TIME) = date(@p3)"
                    + " AND (@p4 = '' OR strftime('%H:%M', FREQUENCY_TIME) = @p4)";
            return Execute("UPDATE IN_ORDER_EXEC_RECORD SET " + set + where, userSysId, time, patInHosId, day, frequencyTime ?? "");
        }

        public DataSet SelectInOrdersByOrderMainId(decimal orderMainId)
        {
            return Query("SELECT * FROM IN_ORDER WHERE ORDER_MAIN_ID = @p0 ORDER BY FLAG_DERIVE, IN_ORDER_ID", orderMainId);
        }

        public DataSet SelectInOrdersWithRelated(string inOrderIds)
        {
            string ids = IdList(inOrderIds);
            // Returns the listed orders plus every order whose RELATION_ORDER_MAIN_ID is the main
            // order of any listed one.
            return Query("SELECT * FROM IN_ORDER WHERE IN_ORDER_ID IN (" + ids + ") OR RELATION_ORDER_MAIN_ID IN"
                + " (SELECT ORDER_MAIN_ID FROM IN_ORDER WHERE IN_ORDER_ID IN (" + ids + ")) ORDER BY IN_ORDER_ID");
        }

        private static string Select()
        {
            // Arguments follow placeholder order: execution nurse, end nurse, stop nurse.
            return string.Format(RecordSql, UserName("R.MOBILE_EXEC_NURSE_ID"), UserName("R.MOBILE_END_NURSE_ID"), UserName("O.STOP_NURSE_ID"));
        }

        /// <summary>
        /// 系统用户ID列所指的职工姓名
        /// </summary>
        private static string UserName(string column)
        {
            // A correlated subquery gives NULL when the system user has no match.
            return "(SELECT X.UESR_NAME FROM USERS_SYS Y JOIN USERS X ON X.USER_ID = Y.USER_ID WHERE Y.USER_SYS_ID = " + column + ")";
        }

        /// <summary>
        /// 执行方式（用法分类、检验、检查取其并）、用法、频次、只取医生医嘱的条件
        /// </summary>
        private static string OrderFilter(string usageClassId, string isLis, string isPacs, string usageIds, string frequencyIds, string onlyDocOrder)
        {
            // The usage-class, lab and exam conditions are ORed inside one bracket, while usage,
            // frequency and doctor-order filters are ANDed after it. For example, usageClassId "3"
            // with isLis "1" gives " AND (U.USAGE_CLASS_ID IN (3) OR O.ORDER_SPECIAL BETWEEN 1000
            // AND 2000)".
            List<string> kinds = new List<string>();
            if (!string.IsNullOrEmpty(usageClassId))
            {
                kinds.Add("U.USAGE_CLASS_ID IN (" + IdList(usageClassId) + ")");
            }
            if (isLis == "1")
            {
                kinds.Add("O.ORDER_SPECIAL BETWEEN 1000 AND 2000");
            }
            if (isPacs == "1")
            {
                kinds.Add("O.ORDER_SPECIAL BETWEEN 5001 AND 5500");
            }
            string sql = kinds.Count > 0 ? " AND (" + string.Join(" OR ", kinds) + ")" : "";
            if (!string.IsNullOrEmpty(usageIds))
            {
                sql += " AND O.USAGE_ID IN (" + IdList(usageIds) + ")";
            }
            if (!string.IsNullOrEmpty(frequencyIds))
            {
                sql += " AND O.FREQUENCY_ID IN (" + IdList(frequencyIds) + ")";
            }
            // onlyDocOrder "1" keeps only orders with a DOC_ORDER_ID above 0.
            return sql + (onlyDocOrder == "1" ? " AND O.DOC_ORDER_ID > 0" : "");
        }

        private static string Arg(List<object> args, object value)
        {
            args.Add(value);
            return "@p" + (args.Count - 1);
        }
    }
}
