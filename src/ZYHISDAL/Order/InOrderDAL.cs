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

        public bool InsertInOrders(InOrder inOrder)
        {
            return Insert("IN_ORDER", inOrder) > 0;
        }

        public bool InsertInOrders(IList<InOrder> inOrders)
        {
            return inOrders.All(InsertInOrders);
        }

        public bool InsertInOrderExtend(InOrderExtend inOrderExtend)
        {
            return Insert("IN_ORDER_EXTEND", inOrderExtend) > 0;
        }

        public bool InsertInOrderExtend(IList<InOrderExtend> inOrderExtends)
        {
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
            return list.Count == 0 ? null : list;
        }

        public IList<InOrder> SelectInOrdersByIds(decimal patInHosId, string inOrderIds)
        {
            return ToList<InOrder>(Query("SELECT * FROM IN_ORDER WHERE PAT_IN_HOS_ID = @p0 AND IN_ORDER_ID IN (" + IdList(inOrderIds) + ")", patInHosId));
        }

        public bool UpdateOrderStatusExtendByInOrderId(string inOrderIds, int trackType, string operatorId, string deptId)
        {
            return Execute("UPDATE IN_ORDER_EXTEND SET ORDER_STATUS_EXTEND = @p0, EXTEND_OPERATOR_ID = @p1, EXTEND_DEPT_ID = @p2"
                + " WHERE IN_ORDER_ID IN (" + IdList(inOrderIds) + ")", trackType, operatorId, deptId) > 0;
        }

        public int UpdateInOrderStatusForExec(decimal patInHosId, string inOrderIds, int orderStatus, string nurseId, DateTime execTime)
        {
            return Execute("UPDATE IN_ORDER SET ORDER_STATUS = @p1, EXEC_NURSE_ID = @p2, LAST_EXEC_TIME = @p3, LAST_BILL_TIME = @p3"
                + " WHERE PAT_IN_HOS_ID = @p0 AND IN_ORDER_ID IN (" + IdList(inOrderIds) + ")", patInHosId, orderStatus, nurseId, execTime);
        }

        public bool UpdateInOrderDocOrder(decimal inOrderId, decimal docOrderId, decimal orderMainId)
        {
            return Execute("UPDATE IN_ORDER SET DOC_ORDER_ID = @p1, ORDER_MAIN_ID = @p2 WHERE IN_ORDER_ID = @p0", inOrderId, docOrderId, orderMainId) > 0;
        }

        public int InsertOrderPreExec(decimal patInHosId, string inOrderIds, DateTime planDate)
        {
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
            return SelectInOrderById(inOrderId);
        }

        public IList<decimal> SelectInOrderIdList(string inOrderIds, string isAddInBillRecord)
        {
            string billed = isAddInBillRecord == "1" ? " AND B.FLAG_EXEC = 1" : "";
            return Query("SELECT IN_ORDER_ID FROM IN_ORDER O WHERE IN_ORDER_ID IN (" + IdList(inOrderIds) + ") AND ORDER_STATUS <> 0"
                + " AND NOT EXISTS (SELECT 1 FROM IN_BILL_RECORD B WHERE B.IN_ORDER_ID = O.IN_ORDER_ID" + billed + ") ORDER BY IN_ORDER_ID")
                .Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => Convert.ToDecimal(r[0])).ToList();
        }

        public IList<decimal> SelctInBillIdByInOrderId(decimal patInHosId, string inOrderIds)
        {
            return Query("SELECT IN_BILL_ID FROM IN_BILL_RECORD WHERE PAT_IN_HOS_ID = @p0 AND FLAG_EXEC = 0 AND IN_ORDER_ID IN (" + IdList(inOrderIds) + ")",
                patInHosId).Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => Convert.ToDecimal(r[0])).ToList();
        }

        public bool ModifyInBillRecordFlagExecForExecNetWorkOrder(string inBillIds, int flagExec)
        {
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
            List<object> patients = Query("SELECT DISTINCT PAT_IN_HOS_ID FROM IN_BILL_RECORD WHERE IN_ORDER_ID IN (" + ids + ")")
                .Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => r[0]).ToList();
            bool deleted = Execute("DELETE FROM IN_BILL_RECORD WHERE IN_ORDER_ID IN (" + ids + ")") > 0;
            foreach (object patInHosId in patients)
            {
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
            return Execute("UPDATE IN_ORDER SET CHARGE_PRICE = @p1, ORDER_NAME = @p2, SPEC = @p3, PRICE = @p4, ORDER_SPECIAL = @p5 WHERE IN_ORDER_ID = @p0",
                inOrderId, chargeId, chargeName, spec, price, chargeType) > 0;
        }

        public bool InsertOrderExeFail(IList<InOrder> inOrders, int failType, string operatorId, DateTime createTime)
        {
            foreach (InOrder order in inOrders)
            {
                Execute("INSERT INTO ORDER_EXE_FAIL_TRACK (IN_ORDER_ID, PAT_IN_HOS_ID, FAIL_TYPE, OPERATOR_ID, CREATE_TIME) VALUES (@p0, @p1, @p2, @p3, @p4)",
                    order.InOrderId, order.PatInHosId, failType, operatorId, createTime);
            }
            return true;
        }
    }
}
