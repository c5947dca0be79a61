/*
 * Data access for inpatient orders and their billing rows. Each method builds one SQL statement,
 * or a short sequence of them, over IN_ORDER, IN_ORDER_EXTEND, IN_BILL_RECORD and related tables.
 * It runs them through the inherited Query, Execute, Insert, First and ToList helpers with
 * positional @p0, @p1… arguments. Comma-separated id strings pass through IdList and are spliced
 * into IN (...) lists, while single values are bound as parameters. Most bool writes report a
 * positive Execute result as success, and the int ones hand the count back. Some methods chain
 * steps: deleting orders clears their extension rows first, and deleting bills recomputes the
 * affected patients' totals afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Order
{
    public class InOrderDAL : AbstractDAL, IInOrderDAL
    {
        public InOrderDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        /// <summary>
        /// Inserts one order. When the caller left InOrderId at zero or below, the id returned by
        /// Insert is written back into the object, so the caller holds the new key afterwards. A
        /// positive caller-supplied id is left unchanged. Returns true only when Insert returned a
        /// positive id.
        /// </summary>
        public bool InsertInOrders(InOrder inOrder)
        {
            decimal id = Insert("IN_ORDER", inOrder);
            if (inOrder.InOrderId <= 0)
            {
                inOrder.InOrderId = id;
            }
            return id > 0;
        }

        public bool InsertInOrders(IList<InOrder> inOrders)
        {
            // All stops at the first order whose insert returns false, so later orders are not
            // attempted and earlier ones stay inserted. An empty list returns true.
            return inOrders.All(InsertInOrders);
        }

        public bool InsertInOrderExtend(InOrderExtend inOrderExtend)
        {
            return Insert("IN_ORDER_EXTEND", inOrderExtend) > 0;
        }

        public bool InsertInOrderExtend(IList<InOrderExtend> inOrderExtends)
        {
            // Same short-circuit rule as the order list overload: stops at the first failed
            // insert, and returns true for an empty list.
            return inOrderExtends.All(InsertInOrderExtend);
        }

        public InOrder SelectInOrderById(decimal inOrderId)
        {
            return First<InOrder>(Query("SELECT * FROM IN_ORDER WHERE IN_ORDER_ID = @p0", inOrderId));
        }

        public IList<InOrder> SelectInOrderList(decimal hospitalId, string inOrderIds)
        {
            IList<InOrder> list = ToList<InOrder>(Query("SELECT * FROM IN_ORDER WHERE HOSPITAL_ID = @p0 AND IN_ORDER_ID IN (" + IdList(inOrderIds) + ")",
                hospitalId.ToString()));
            // An empty match becomes null rather than an empty list, unlike SelectInOrdersByIds,
            // so callers must check for null. Note that hospitalId is bound as its string form.
            return list.Count == 0 ? null : list;
        }

        public IList<InOrder> SelectInOrdersByIds(decimal patInHosId, string inOrderIds)
        {
            return ToList<InOrder>(Query("SELECT * FROM IN_ORDER WHERE PAT_IN_HOS_ID = @p0 AND IN_ORDER_ID IN (" + IdList(inOrderIds) + ")", patInHosId));
        }

        public bool UpdateOrderStatusExtendByInOrderId(string inOrderIds, int trackType, string operatorId, string deptId)
        {
            // Writes trackType into ORDER_STATUS_EXTEND for every extension row of the listed
            // orders. Returns true when at least one row changed.
            return Execute("UPDATE IN_ORDER_EXTEND SET ORDER_STATUS_EXTEND = @p0, EXTEND_OPERATOR_ID = @p1, EXTEND_DEPT_ID = @p2"
                + " WHERE IN_ORDER_ID IN (" + IdList(inOrderIds) + ")", trackType, operatorId, deptId) > 0;
        }

        public int UpdateInOrderStatusForExec(decimal patInHosId, string inOrderIds, int orderStatus, string nurseId, DateTime execTime)
        {
            // @p3 is bound once and written to both LAST_EXEC_TIME and LAST_BILL_TIME, so
            // executing an order also stamps its bill time. The PAT_IN_HOS_ID filter limits the
            // change to that stay even if the id list names other orders. Returns the count from
            // Execute.
            return Execute("UPDATE IN_ORDER SET ORDER_STATUS = @p1, EXEC_NURSE_ID = @p2, LAST_EXEC_TIME = @p3, LAST_BILL_TIME = @p3"
                + " WHERE PAT_IN_HOS_ID = @p0 AND IN_ORDER_ID IN (" + IdList(inOrderIds) + ")", patInHosId, orderStatus, nurseId, execTime);
        }

        public bool UpdateInOrderDocOrder(decimal inOrderId, decimal docOrderId, decimal orderMainId)
        {
            return Execute("UPDATE IN_ORDER SET DOC_ORDER_ID = @p1, ORDER_MAIN_ID = @p2 WHERE IN_ORDER_ID = @p0", inOrderId, docOrderId, orderMainId) > 0;
        }

        public int InsertOrderPreExec(decimal patInHosId, string inOrderIds, DateTime planDate)
        {
            // Adds one pre-execution row per matching order, taking PLAN_TIMES from the order's
            // frequency DAY_TIMES. An order with no frequency row, or a null DAY_TIMES, gets 1.
            // Example: for ids '5,6', where only order 6 has a frequency with DAY_TIMES 3, the
            // rows get PLAN_TIMES 1 and 3.
            return Execute("INSERT INTO ORDER_PRE_EXEC (IN_ORDER_ID, PAT_IN_HOS_ID, PLAN_DATE, PLAN_TIMES)"
                + " SELECT O.IN_ORDER_ID, O.PAT_IN_HOS_ID, @p1, IFNULL(F.DAY_TIMES, 1) FROM IN_ORDER O LEFT JOIN FREQUENCIES F ON F.FREQUENCY_ID = O.FREQUENCY_ID"
                + " WHERE O.PAT_IN_HOS_ID = @p0 AND O.IN_ORDER_ID IN (" + IdList(inOrderIds) + ")", patInHosId, planDate);
        }

        public DataSet SelectInOrdersDsByOrderMainId(string orderMainId)
        {
            return Query("SELECT * FROM IN_ORDER WHERE ORDER_MAIN_ID = @p0 ORDER BY IN_ORDER_ID", orderMainId);
        }

        public bool UpdateOrderStatusOnlyInOrders(decimal patInHosId, string inOrderIds, int orderStatus)
        {
            return Execute("UPDATE IN_ORDER SET ORDER_STATUS = @p1 WHERE PAT_IN_HOS_ID = @p0 AND IN_ORDER_ID IN (" + IdList(inOrderIds) + ")",
                patInHosId, orderStatus) > 0;
        }

        public InOrder SelectInOrdersByOrderId(decimal inOrderId)
        {
            // Runs the same query as SelectInOrderById by delegating to it.
            return SelectInOrderById(inOrderId);
        }

        public IList<decimal> SelectInOrderIdList(string inOrderIds, string isAddInBillRecord)
        {
            // When isAddInBillRecord is exactly "1", only bill rows with FLAG_EXEC = 1 exclude an
            // order, so an order whose bills all have FLAG_EXEC 0 is still returned. Any other
            // value, null included, lets any bill row exclude the order.
            string billed = isAddInBillRecord == "1" ? " AND B.FLAG_EXEC = 1" : "";
            // Returns the ids of listed orders with ORDER_STATUS not 0 that pass the bill check,
            // in ascending order. Column 0 of each row is converted with Convert.ToDecimal.
            return Query("SELECT IN_ORDER_ID FROM IN_ORDER O WHERE IN_ORDER_ID IN (" + IdList(inOrderIds) + ") AND ORDER_STATUS <> 0"
                + " AND NOT EXISTS (SELECT 1 FROM IN_BILL_RECORD B WHERE B.IN_ORDER_ID = O.IN_ORDER_ID" + billed + ") ORDER BY IN_ORDER_ID")
                .Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => Convert.ToDecimal(r[0])).ToList();
        }

        public IList<decimal> SelctInBillIdByInOrderId(decimal patInHosId, string inOrderIds)
        {
            // Collects the ids of bill rows with FLAG_EXEC = 0 that belong to the listed orders of
            // one stay.
            return Query("SELECT IN_BILL_ID FROM IN_BILL_RECORD WHERE PAT_IN_HOS_ID = @p0 AND FLAG_EXEC = 0 AND IN_ORDER_ID IN (" + IdList(inOrderIds) + ")",
                patInHosId).Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => Convert.ToDecimal(r[0])).ToList();
        }

        public bool ModifyInBillRecordFlagExecForExecNetWorkOrder(string inBillIds, int flagExec)
        {
            // EXEC_NURSE_ID is read from HisDataObj.UserSysId at call time instead of being passed
            // in.
            return Execute("UPDATE IN_BILL_RECORD SET FLAG_EXEC = @p0, EXEC_NURSE_ID = @p1 WHERE IN_BILL_ID IN (" + IdList(inBillIds) + ")",
                flagExec, HisDataObj.UserSysId) > 0;
        }

        public bool UpdateInOrderStatusById(decimal inOrderId, int dispenseStatus, int orderStatus)
        {
            return Execute("UPDATE IN_ORDER SET DISPENSE_STATUS = @p1, ORDER_STATUS = @p2 WHERE IN_ORDER_ID = @p0", inOrderId, dispenseStatus, orderStatus) > 0;
        }

        public bool UpdateDocOrderStatusById(decimal docOrderId, int orderStatus)
        {
            return Execute("UPDATE DOC_ORDER SET ORDER_STATUS = @p1 WHERE DOC_ORDER_ID = @p0", docOrderId, orderStatus) > 0;
        }

        public bool UpdateInBillRecordOperator(string inOrderIds, string operatorId)
        {
            return Execute("UPDATE IN_BILL_RECORD SET EXEC_NURSE_ID = @p0 WHERE IN_ORDER_ID IN (" + IdList(inOrderIds) + ")", operatorId) > 0;
        }

        public bool DeleteInBillRecordByInOrderId(string inOrderIds)
        {
            string ids = IdList(inOrderIds);
            // The patients are gathered before the delete, because once the bill rows are gone
            // nothing links the orders to their stays.
            List<object> patients = Query("SELECT DISTINCT PAT_IN_HOS_ID FROM IN_BILL_RECORD WHERE IN_ORDER_ID IN (" + ids + ")")
                .Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => r[0]).ToList();
            // The same id text is used for the query and for the delete, so both cover the same
            // orders.
            bool deleted = Execute("DELETE FROM IN_BILL_RECORD WHERE IN_ORDER_ID IN (" + ids + ")") > 0;
            foreach (object patInHosId in patients)
            {
                // TOTAL_COSTS is recomputed from the remaining bill AMOUNT values, and a patient
                // with no bills left gets 0 through IFNULL. Example: with bills of 30 and 20,
                // deleting the 20 one leaves TOTAL_COSTS at 30. These updates do not change the
                // return value.
                Execute("UPDATE PAT_IN_HOSPITAL SET TOTAL_COSTS = (SELECT IFNULL(SUM(AMOUNT), 0) FROM IN_BILL_RECORD WHERE PAT_IN_HOS_ID = @p0)"
                    + " WHERE PAT_IN_HOS_ID = @p0", patInHosId);
            }
            return deleted;
        }

        public bool UpdateInBillRecordFlagExecByInOrderId(string inOrderIds, int flagExec)
        {
            return Execute("UPDATE IN_BILL_RECORD SET FLAG_EXEC = @p0 WHERE IN_ORDER_ID IN (" + IdList(inOrderIds) + ")", flagExec) > 0;
        }

        public bool UpdateInOrderExeDept(string inOrderIds, string exeDeptId)
        {
            return Execute("UPDATE IN_ORDER SET EXE_DEPT_ID = @p0 WHERE IN_ORDER_ID IN (" + IdList(inOrderIds) + ")", exeDeptId) > 0;
        }

        public bool UpdateInOrderChargePrice(decimal inOrderId, decimal chargeId, string chargeName, string spec, decimal price, int chargeType)
        {
            // chargeId is written to CHARGE_PRICE, chargeName to ORDER_NAME and chargeType to
            // ORDER_SPECIAL.
            return Execute("UPDATE IN_ORDER SET CHARGE_PRICE = @p1, ORDER_NAME = @p2, SPEC = @p3, PRICE = @p4, ORDER_SPECIAL = @p5 WHERE IN_ORDER_ID = @p0",
                inOrderId, chargeId, chargeName, spec, price, chargeType) > 0;
        }

        public bool InsertOrderExeFail(IList<InOrder> inOrders, int failType, string operatorId, DateTime createTime)
        {
            // Runs one insert per order and ignores the Execute results, so the method returns
            // true in every case, including an empty list.
            foreach (InOrder order in inOrders)
            {
                Execute("INSERT INTO ORDER_EXE_FAIL_TRACK (IN_ORDER_ID, PAT_IN_HOS_ID, FAIL_TYPE, OPERATOR_ID, CREATE_TIME) VALUES (@p0, @p1, @p2, @p3, @p4)",
                    order.InOrderId, order.PatInHosId, failType, operatorId, createTime);
            }
            return true;
        }

        public DataSet SelectInOrderInBillDs(decimal patInHosId, string inOrderIds)
        {
            // Pairs each listed order with its bill rows that have QUANTITY > 0 and a REFUND_ID
            // that is null or not positive. An order with several such bills appears once per
            // bill, sorted by IN_BILL_ID. PRICE comes from the bill row, not from the order.
            return Query("SELECT B.IN_BILL_ID, O.IN_ORDER_ID, O.ORDER_MAIN_ID, O.ORDER_TYPE, O.ORDER_NAME, O.SPEC, O.GET_UNIT, O.GET_QUANTITY, B.PRICE,"
                + " O.EXE_DEPT_ID, O.NURSE_DEPT_ID FROM IN_ORDER O JOIN IN_BILL_RECORD B ON B.IN_ORDER_ID = O.IN_ORDER_ID WHERE O.PAT_IN_HOS_ID = @p0"
                + " AND O.IN_ORDER_ID IN (" + IdList(inOrderIds) + ") AND B.QUANTITY > 0 AND IFNULL(B.REFUND_ID, 0) <= 0 ORDER BY B.IN_BILL_ID", patInHosId);
        }

        public int UpdateInOrderSign(decimal patInHosId, string inOrderIds, string statusList, string nurseId)
        {
            // Sets ORDER_STATUS to 3 and records the signing nurse, but only for orders whose
            // current status appears in statusList; orders in other states are left as they are.
            // statusList is spliced through IdList like an id list. Returns the count from
            // Execute.
            return Execute("UPDATE IN_ORDER SET ORDER_STATUS = 3, SIGN_NURSE_ID = @p1 WHERE PAT_IN_HOS_ID = @p0 AND IN_ORDER_ID IN (" + IdList(inOrderIds)
                + ") AND ORDER_STATUS IN (" + IdList(statusList) + ")", patInHosId, nurseId);
        }

        public int DeleteInOrdersNotBilled(decimal patInHosId, string inOrderIds)
        {
            // Shared filter: orders of the stay that are in the list, whose status is not 7 (null
            // counts as 0), and that have no bill row at all. It refers to IN_ORDER.IN_ORDER_ID,
            // so it only fits a statement whose outer table is IN_ORDER.
            string where = " PAT_IN_HOS_ID = @p0 AND IN_ORDER_ID IN (" + IdList(inOrderIds) + ") AND IFNULL(ORDER_STATUS, 0) <> 7"
                + " AND NOT EXISTS (SELECT 1 FROM IN_BILL_RECORD B WHERE B.IN_ORDER_ID = IN_ORDER.IN_ORDER_ID)";
            // Extension rows are deleted first. Once the IN_ORDER rows are gone, this subquery
            // could no longer find their ids, and the extension rows would remain.
            Execute("DELETE FROM IN_ORDER_EXTEND WHERE IN_ORDER_ID IN (SELECT IN_ORDER_ID FROM IN_ORDER WHERE" + where + ")", patInHosId);
            // Returns the count for the IN_ORDER delete only.
            return Execute("DELETE FROM IN_ORDER WHERE" + where, patInHosId);
        }

        public int UpdateInOrderStop(decimal patInHosId, string inOrderIds, string stopDocId, DateTime stopTime, DateTime stopTimeSys, string nurseId,
            string nurseDeptId, DateTime nurseStopTime, DateTime nurseStopTimeSys)
        {
            // Only orders whose status is not 0 (null counts as 0) and that have no STOP_NURSE_ID
            // yet are stopped, so an already stopped order keeps its first stop data. A null or
            // empty inOrderIds drops the id filter and stops every qualifying order of the stay.
            return Execute("UPDATE IN_ORDER SET STOP_DOC_ID = @p1, STOP_TIME = @p2, STOP_TIME_SYS = @p3, STOP_NURSE_ID = @p4, STOP_NURSE_DEPT_ID = @p5,"
                + " NURSE_STOP_TIME = @p6, NURSE_STOP_TIME_SYS = @p7 WHERE PAT_IN_HOS_ID = @p0 AND IFNULL(ORDER_STATUS, 0) <> 0 AND STOP_NURSE_ID IS NULL"
                + (string.IsNullOrEmpty(inOrderIds) ? "" : " AND IN_ORDER_ID IN (" + IdList(inOrderIds) + ")"),
                patInHosId, stopDocId, stopTime, stopTimeSys, nurseId, nurseDeptId, nurseStopTime, nurseStopTimeSys);
        }
    

        public int UpdateContinuedInOrderStart(decimal patInHosId, string inOrderIds, DateTime startTime)
        {
            // Only orders with FLAG_CONTINUED = 1 change, and both START_TIME and LAST_EXEC_TIME
            // are set to startTime.
            return Execute("UPDATE IN_ORDER SET START_TIME = @p1, LAST_EXEC_TIME = @p1 WHERE PAT_IN_HOS_ID = @p0 AND FLAG_CONTINUED = 1"
                + " AND IN_ORDER_ID IN (" + IdList(inOrderIds) + ")", patInHosId, startTime);
        }

        /// <summary>
        /// Searches order charges across patients. A null string argument is bound as '', and an
        /// empty string or a non-positive number switches its filter off.
        /// </summary>
        public DataSet SelectInOrderCharges(string patInHosIds, string exeDeptId, string wardId, int orderProp, int orderType, decimal chargePriceId, string bedNo,
            string beginDate, string endDate, bool onlyValid)
        {
            // Each filter reads (@pN empty or ≤ 0 OR condition). Patient ids are spliced, and -1
            // is used when the list is empty so the IN list is never empty; @p0 = '' then matches
            // every patient anyway. endDate becomes inclusive because INSERT_TIME is compared with
            // the day after it. FLAG_EXEC is the highest bill FLAG_EXEC among bills with positive
            // quantity, or 0 when there are none.
            return Query("SELECT O.IN_ORDER_ID, O.PAT_IN_HOS_ID, O.ORDER_PROP, O.ORDER_STATUS, O.BABY_ID, C.BABY_NAME, O.EXE_DEPT_ID, E.DEPT_NAME AS EXE_DEPT_NAME,"
                + " B.BED_NO, I.IN_PAT_NAME, I.SEX, P.PAT_AGE, CC.CHARGE_CLASS_NAME, O.ORDER_NAME, D.ORDER_NAME AS DOC_ORDER_NAME, O.GET_QUANTITY, O.GET_UNIT,"
                + " O.PRICE, R.DEPT_NAME AS ORDER_DEPT_NAME, U.UESR_NAME, D.INSERT_TIME AS DOC_INSERT_TIME, O.LAST_EXEC_TIME, O.MEMO, X.UESR_NAME AS EXEC_UESR_NAME,"
                + " O.LAST_BILL_TIME, IFNULL((SELECT MAX(F.FLAG_EXEC) FROM IN_BILL_RECORD F WHERE F.IN_ORDER_ID = O.IN_ORDER_ID AND F.QUANTITY > 0), 0) AS FLAG_EXEC"
                + " FROM IN_ORDER O JOIN PAT_IN_HOSPITAL P ON P.PAT_IN_HOS_ID = O.PAT_IN_HOS_ID JOIN IN_PATS I ON I.IN_PAT_ID = P.IN_PAT_ID"
                + " LEFT JOIN BED B ON B.BED_ID = P.BED_ID LEFT JOIN CHARGE_CLASS CC ON CC.CHARGE_CLASS_ID = P.CHARGE_CLASS_ID"
                + " LEFT JOIN DOC_ORDER D ON D.DOC_ORDER_ID = O.DOC_ORDER_ID LEFT JOIN DEPARTMENT E ON E.DEPT_ID = O.EXE_DEPT_ID"
                + " LEFT JOIN DEPARTMENT R ON R.DEPT_ID = O.ORDER_DEPT_ID LEFT JOIN USERS_SYS Y ON Y.USER_SYS_ID = O.ORDER_DOC_ID"
                + " LEFT JOIN USERS U ON U.USER_ID = Y.USER_ID LEFT JOIN USERS_SYS Z ON Z.USER_SYS_ID = O.EXEC_NURSE_ID LEFT JOIN USERS X ON X.USER_ID = Z.USER_ID"
                + " LEFT JOIN PAT_IN_BABY C ON C.BABY_ID = O.BABY_ID"
                + " WHERE (@p0 = '' OR O.PAT_IN_HOS_ID IN (" + (string.IsNullOrEmpty(patInHosIds) ? "-1" : IdList(patInHosIds)) + "))"
                + " AND (@p1 = '' OR O.EXE_DEPT_ID = @p1) AND (@p2 = '' OR P.PAT_WARD_ID = @p2) AND (@p3 <= 0 OR O.ORDER_PROP = @p3)"
                + " AND (@p4 <= 0 OR O.ORDER_TYPE = @p4) AND (@p5 <= 0 OR O.CHARGE_PRICE = @p5) AND (@p6 = '' OR B.BED_NO = @p6)"
                + " AND (@p7 = '' OR O.INSERT_TIME >= @p7) AND (@p8 = '' OR O.INSERT_TIME < date(@p8, '+1 day')) AND (@p9 = 0 OR O.ORDER_STATUS <> 0)"
                + " ORDER BY B.BED_NO, O.IN_ORDER_ID", patInHosIds ?? "", exeDeptId ?? "", wardId ?? "", orderProp, orderType, chargePriceId, bedNo ?? "",
                beginDate ?? "", endDate ?? "", onlyValid);
        }

        public DataSet SelectBabyById(decimal babyId)
        {
            return Query("SELECT * FROM PAT_IN_BABY WHERE BABY_ID = @p0", babyId);
        }
    }
}
