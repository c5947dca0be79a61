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
    }
}
