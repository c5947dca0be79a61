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

        public int SelectMaxOrderNo(decimal patInHosId, decimal inPatId)
        {
            return Convert.ToInt32(Scalar("SELECT IFNULL(MAX(SORT_NO), 0) FROM DOC_ORDER WHERE PAT_IN_HOS_ID = @p0 AND IN_PAT_ID = @p1", patInHosId, inPatId));
        }

        public IDictionary<string, string> SelectOrderDict(decimal orderId)
        {
            DataSet ds = Query("SELECT D.EXE_DEPT_ID, D.ORDER_CLASS AS ORDER_CLASS_ID, C.ORDER_CLASS_NAME, D.ORDERS_NAME, D.ORDER_TYPE, D.PRICE, D.FLAG_ST"
                + " FROM DICT_ORDERS D LEFT JOIN ORDER_CLASS C ON C.ORDER_CLASS_ID = D.ORDER_CLASS WHERE D.ORDER_ID = @p0", orderId);
            if (ds.Tables[0].Rows.Count == 0)
            {
                throw new Exception("医嘱项目" + orderId + "不存在！");
            }
            DataRow row = ds.Tables[0].Rows[0];
            Dictionary<string, string> dict = new Dictionary<string, string>();
            foreach (DataColumn column in ds.Tables[0].Columns)
            {
                object value = row[column];
                dict[column.ColumnName] = Convert.ToString(value);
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
            return Query("SELECT * FROM DOC_ORDER WHERE PAT_IN_HOS_ID = @p0 AND ORDER_PROP = @p1 AND FLAG_INVALID = 0 AND ORDER_MAIN_ID IN ("
                + IdList(orderMainIds) + ") ORDER BY SORT_NO", patInHosId, orderProp);
        }

        public DataTable SelectUnsignedDocOrders(decimal patInHosId, int orderType)
        {
            return Query("SELECT DISTINCT ORDER_MAIN_ID FROM DOC_ORDER WHERE PAT_IN_HOS_ID = @p0 AND ORDER_TYPE = @p1 AND ORDER_STATUS = 9 AND FLAG_INVALID = 0",
                patInHosId, orderType).Tables[0];
        }

        public int SignDocOrders(string orderMainIds, int orderType, decimal patInHosId, string docId, string deptId)
        {
            string filter = orderType < 0 ? "ORDER_MAIN_ID IN (" + IdList(orderMainIds) + ")" : "ORDER_TYPE = @p3";
            return Execute("UPDATE DOC_ORDER SET ORDER_STATUS = 1, SIGN_DOC_ID1 = @p1, SIGN_DEPT_ID1 = @p2"
                + " WHERE PAT_IN_HOS_ID = @p0 AND ORDER_STATUS = 9 AND FLAG_INVALID = 0 AND " + filter, patInHosId, docId, deptId, orderType);
        }

        public int DeleteDocOrders(string orderMainIds, decimal patInHosId, bool isInvalid)
        {
            string where = " WHERE PAT_IN_HOS_ID = @p0 AND ORDER_MAIN_ID IN (" + IdList(orderMainIds) + ")";
            if (isInvalid)
            {
                return Execute("UPDATE DOC_ORDER SET ORDER_STATUS = 0, FLAG_INVALID = 1" + where, patInHosId);
            }
            Execute("DELETE FROM DOC_ORDER_EXTEND WHERE DOC_ORDER_ID IN (SELECT DOC_ORDER_ID FROM DOC_ORDER" + where + ")", patInHosId);
            return Execute("DELETE FROM DOC_ORDER" + where, patInHosId);
        }

        public int StopDocOrders(string orderMainIds, decimal patInHosId, DateTime stopTime, string docId, string deptId, bool cancel)
        {
            string where = " WHERE PAT_IN_HOS_ID = @p0 AND FLAG_INVALID = 0 AND ORDER_MAIN_ID IN (" + IdList(orderMainIds) + ")";
            if (cancel)
            {
                return Execute("UPDATE DOC_ORDER SET STOP_TYPE = 0, STOP_DOC_ID = '', STOP_DEPT_ID = ''" + where + " AND STOP_TYPE = 1", patInHosId);
            }
            return Execute("UPDATE DOC_ORDER SET STOP_TYPE = 1, STOP_TIME = @p1, STOP_TIME_SYS = datetime('now','localtime'), STOP_DOC_ID = @p2, STOP_DEPT_ID = @p3"
                + where, patInHosId, stopTime, docId, deptId);
        }

        public DataTable SelectSingleOrder(string orderMainId, decimal patInHosId)
        {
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
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM DOC_ORDER WHERE PAT_IN_HOS_ID = @p0 AND ORDER_ID = @p1 AND BABY_ID = @p2"
                + " AND FLAG_INVALID = 0 AND date(INSERT_TIME) = date(@p3)", patInHosId, orderId, babyId, today));
        }

        public int SelectSpecialOrderCount(decimal patInHosId, string orderSpecials, decimal? babyId)
        {
            string baby = babyId == null ? "" : babyId > 0 ? " AND BABY_ID = @p1" : " AND IFNULL(BABY_ID, -1) <= 0";
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM DOC_ORDER WHERE PAT_IN_HOS_ID = @p0 AND FLAG_INVALID = 0 AND ORDER_SPECIAL IN ("
                + IdList(orderSpecials) + ")" + baby, patInHosId, babyId ?? -1));
        }

        public int DeleteDocOrdersByIds(string docOrderIds)
        {
            Execute("DELETE FROM DOC_ORDER_EXTEND WHERE DOC_ORDER_ID IN (" + IdList(docOrderIds) + ")");
            return Execute("DELETE FROM DOC_ORDER WHERE DOC_ORDER_ID IN (" + IdList(docOrderIds) + ")");
        }
    }
}
