/*
 * Reads and writes ORDER_LIMIT_DICT rows, which tie a drug or order item to a limit type and,
 * optionally, to a doctor, department, role or post title. Inserts and the filtered query go
 * through the AbstractDAL helpers using the transfer given to the constructor. Invalidation sets
 * FLAG_INVALID to 1 one row at a time.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZYHISModel.COMM;
using ZYUtilTools;

namespace ZYHISDAL.COMM
{
    public class OrderLimitDictDAL : AbstractDAL, IOrderLimitDictDAL
    {
        public OrderLimitDictDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        /// <summary>
        /// FLAG_INVALID is filled from IsInvalid as an extra column/value pair. The method returns
        /// true when Insert gives a positive value.
        /// </summary>
        public bool InsertOrderLimitDict(OrderLimitDict model)
        {
            return Insert("ORDER_LIMIT_DICT", model, "FLAG_INVALID", model.IsInvalid) > 0;
        }

        public DataSet SelectOrderLimitByModel(OrderLimitDict model, int isInvalid)
        {
            // ORDER_PROP 1 picks the drug id and drug name; any other value picks the order id and
            // order name. ORDER_PROP, LIMIT_TYPE and FLAG_INVALID must always match. A drug,
            // order, role or post title id of -1 drops that filter, as does a doctor or department
            // of '' or '-1'.
            string sql = "SELECT L.AUTO_ID, L.ORDER_PROP, CASE L.ORDER_PROP WHEN 1 THEN L.DRUG_ID ELSE L.ORDER_ID END AS ITEM_ID,"
                + " CASE L.ORDER_PROP WHEN 1 THEN D.DRUG_NAME ELSE O.ORDERS_NAME END AS ITEM_NAME, L.LIMIT_TYPE,"
                + " L.DOC_SYS_ID, U.UESR_NAME AS DOC_NAME, L.DEPT_ID, P.DEPT_NAME, L.ROLE_ID, R.ROLE_NAME,"
                + " L.POST_TITLE_ID, T.POST_TITLE_NAME, L.CREATE_TIME, L.FLAG_INVALID"
                + " FROM ORDER_LIMIT_DICT L LEFT JOIN DRUG D ON D.DRUG_ID = L.DRUG_ID"
                + " LEFT JOIN DICT_ORDERS O ON O.ORDER_ID = L.ORDER_ID LEFT JOIN USERS_SYS S ON S.USER_SYS_ID = L.DOC_SYS_ID"
                + " LEFT JOIN USERS U ON U.USER_ID = S.USER_ID"
                + " LEFT JOIN DEPARTMENT P ON P.DEPT_ID = L.DEPT_ID LEFT JOIN ROLE R ON R.ROLE_ID = L.ROLE_ID"
                + " LEFT JOIN POST_TITLE T ON T.POST_TITLE_ID = L.POST_TITLE_ID"
                + " WHERE L.ORDER_PROP = @p0 AND L.LIMIT_TYPE = @p1 AND L.FLAG_INVALID = @p2"
                + " AND (@p3 = -1 OR L.DRUG_ID = @p3) AND (@p4 = -1 OR L.ORDER_ID = @p4)"
                + " AND (@p5 IN ('', '-1') OR L.DOC_SYS_ID = @p5) AND (@p6 IN ('', '-1') OR L.DEPT_ID = @p6)"
                + " AND (@p7 = -1 OR L.ROLE_ID = @p7) AND (@p8 = -1 OR L.POST_TITLE_ID = @p8) ORDER BY L.AUTO_ID";
            return Query(sql, model.OrderProp, model.LimitType, isInvalid, model.DrugId, model.OrderId,
                model.DocSysId, model.DeptId, model.RoleId, model.PostTitleId);
        }

        public bool UpdateOrderLimitInvalid(string autoIds)
        {
            // autoIds is a comma list such as "3,5". All entries are parsed before any update
            // runs, so decimal.Parse throws on a non-numeric entry without touching the table.
            List<decimal> ids = autoIds.Split(',').Select(decimal.Parse).ToList();
            int updated = 0;
            foreach (decimal id in ids)
            {
                updated += Execute("UPDATE ORDER_LIMIT_DICT SET FLAG_INVALID = 1 WHERE AUTO_ID = @p0", id);
            }
            // Returns true only when the summed counts equal the id count. For "3,5" with each
            // update reporting one row, 2 == 2.
            return updated == ids.Count;
        }
    }
}
