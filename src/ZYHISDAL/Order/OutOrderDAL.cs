/*
 * Reads and changes outpatient orders in OUT_ORDERS, mostly selected by a list of main order IDs,
 * and links them to charges through OUT_CHARGE_CURE, OUT_CHARGE_MED, OUT_CHARGE_MAIN and
 * OUT_ORDER_CHARGE_TMP. Status updates are guarded in SQL: they apply only while ORDER_STATUS is
 * at most, or exactly, a given value, and the bool result says whether the order was still in that
 * state. Each @pN takes the Nth argument after the SQL, so placeholders can appear out of order
 * but the arguments cannot be reordered.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Order
{
    public class OutOrderDAL : AbstractDAL, IOutOrderDAL
    {
        public OutOrderDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public decimal SelectMaxOutOrderNo(decimal patId, decimal cardId)
        {
            // IFNULL turns the no-orders case into 0, so a patient's first order on a card sees 0
            // as the current maximum.
            return Convert.ToDecimal(Scalar("SELECT IFNULL(MAX(OUT_ORDER_NO), 0) FROM OUT_ORDERS WHERE PAT_ID = @p0 AND CARD_ID = @p1", patId, cardId));
        }

        public bool InsertOutOrders(OutOrders outOrders)
        {
            return Insert("OUT_ORDERS", outOrders) > 0;
        }

        public IList<OutOrders> SelectOutOrdersByMainOrderIds(string mainOrderIds)
        {
            return ToList<OutOrders>(Query("SELECT * FROM OUT_ORDERS WHERE FLAG_INVALID = 0 AND MAIN_ORDER_ID IN (" + IdList(mainOrderIds) + ") ORDER BY OUT_ORDER_ID"));
        }

        public int SelectChargedCount(string mainOrderIds)
        {
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM OUT_CHARGE_CURE C JOIN OUT_ORDERS O ON O.OUT_ORDER_ID = C.ORDER_ID"
                + " WHERE O.MAIN_ORDER_ID IN (" + IdList(mainOrderIds) + ")"));
        }

        public bool InvalidOutOrders(string mainOrderIds)
        {
            return Execute("UPDATE OUT_ORDERS SET FLAG_INVALID = 1 WHERE MAIN_ORDER_ID IN (" + IdList(mainOrderIds) + ")") > 0;
        }

        public bool DeleteOutOrders(string mainOrderIds)
        {
            return Execute("DELETE FROM OUT_ORDERS WHERE MAIN_ORDER_ID IN (" + IdList(mainOrderIds) + ")") > 0;
        }

        public bool UpdateOrderStatusByInvoiceDetailIds(string invoiceDetailIds, int orderStatus)
        {
            // The result is compared with >= 0, so invoice details with no linked cure order still
            // give true; the executor and execution time are cleared along with setting the new
            // status.
            return Execute("UPDATE OUT_ORDERS SET ORDER_STATUS = @p0, EXE_SYS_ID = NULL, EXE_TIME = NULL WHERE OUT_ORDER_ID IN"
                + " (SELECT ORDER_ID FROM OUT_CHARGE_CURE WHERE INVOICE_DETAIL_ID IN (" + IdList(invoiceDetailIds) + "))", orderStatus) >= 0;
        }

        public bool UpdateOrderExeByInvoiceDetailIds(string invoiceDetailIds, string exeSysId, DateTime exeTime)
        {
            string ids = IdList(invoiceDetailIds);
            // ids is built once and used in both the cure and the medicine charge subqueries, so
            // an order linked through either table is stamped.
            return Execute("UPDATE OUT_ORDERS SET EXE_SYS_ID = @p0, EXE_TIME = @p1 WHERE OUT_ORDER_ID IN (SELECT ORDER_ID FROM OUT_CHARGE_CURE WHERE INVOICE_DETAIL_ID IN ("
                + ids + ") UNION SELECT ORDER_ID FROM OUT_CHARGE_MED WHERE INVOICE_DETAIL_ID IN (" + ids + "))", exeSysId, exeTime) >= 0;
        }

        public OutOrders SelectOutOrderById(decimal outOrderId)
        {
            return First<OutOrders>(Query("SELECT * FROM OUT_ORDERS WHERE OUT_ORDER_ID = @p0", outOrderId));
        }

        public DataSet SelectUnchargedOutOrders(decimal patId, decimal cardId, string mainOrderIds)
        {
            // Only orders that have a row in OUT_ORDER_CHARGE_TMP for the same patient with
            // IS_INVALID 0 are returned.
            return Query("SELECT O.* FROM OUT_ORDERS O WHERE O.PAT_ID = @p0 AND O.CARD_ID = @p1 AND O.FLAG_INVALID = 0 AND O.MAIN_ORDER_ID IN (" + IdList(mainOrderIds) + ")"
                + " AND EXISTS (SELECT 1 FROM OUT_ORDER_CHARGE_TMP T WHERE T.ORDER_ID = O.OUT_ORDER_ID AND T.PAT_ID = O.PAT_ID AND T.IS_INVALID = 0)"
                + " ORDER BY O.OUT_ORDER_ID", patId, cardId);
        }

        public DataSet SelectChargedDetails(decimal patId, decimal? cardId, string mainOrderIds)
        {
            // A null cardId makes @p1 IS NULL true, so orders on any card match; only details on
            // invoices with INVOICE_STATUS 0 and a positive QUANTITY are listed.
            return Query("SELECT D.INVOICE_DETAIL_ID, D.FLAG_EXEC, O.OUT_ORDER_ID, O.ORDER_NAME FROM OUT_ORDERS O"
                + " JOIN OUT_CHARGE_CURE D ON D.ORDER_ID = O.OUT_ORDER_ID AND D.OUT_PAT_ID = O.PAT_ID JOIN OUT_CHARGE_MAIN M ON M.INVOICE_ID = D.INVOICE_ID"
                + " WHERE O.PAT_ID = @p0 AND (@p1 IS NULL OR O.CARD_ID = @p1) AND O.MAIN_ORDER_ID IN (" + IdList(mainOrderIds) + ")"
                + " AND M.INVOICE_STATUS = 0 AND D.QUANTITY > 0 ORDER BY D.INVOICE_DETAIL_ID", patId, cardId);
        }

        public int SelectSignedCount(string mainOrderIds)
        {
            // An order counts once it has reached status 1 or higher, or has been invalidated.
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM OUT_ORDERS WHERE MAIN_ORDER_ID IN (" + IdList(mainOrderIds) + ") AND (ORDER_STATUS >= 1 OR FLAG_INVALID = 1)"));
        }

        public bool UpdateOutOrderStatus(decimal outOrderId, int maxStatus, int newStatus, bool isInvalid)
        {
            // MAX(FLAG_INVALID, @p3) never lowers the flag, so an order already invalid stays
            // invalid whatever isInvalid is. Example: with maxStatus 1 and newStatus 2, an order
            // at status 0 or 1 moves to 2 and true comes back; an order at 3 is untouched and
            // false comes back.
            return Execute("UPDATE OUT_ORDERS SET ORDER_STATUS = @p2, FLAG_INVALID = MAX(FLAG_INVALID, @p3) WHERE OUT_ORDER_ID = @p0 AND ORDER_STATUS <= @p1",
                outOrderId, maxStatus, newStatus, isInvalid) > 0;
        }

        public bool UpdateOutOrderForExecDeptId(decimal outOrderId, DateTime exeTime, int maxStatus, int newStatus)
        {
            // The executor is the current user, or an empty string when HisDataObj is not set.
            return Execute("UPDATE OUT_ORDERS SET ORDER_STATUS = @p3, EXE_TIME = @p1, EXE_SYS_ID = @p4 WHERE OUT_ORDER_ID = @p0 AND ORDER_STATUS <= @p2",
                outOrderId, exeTime, maxStatus, newStatus, HisDataObj == null ? "" : HisDataObj.UserSysId) > 0;
        }

        public IList<OutOrders> SelectOutOrdersByCol(decimal patId, string column, string value)
        {
            // The column name is spliced into the SQL, so it must look like an identifier: a
            // letter or underscore followed by letters, digits or underscores. Anything else
            // raises ArgumentException; the value itself is bound as @p1.
            if (!System.Text.RegularExpressions.Regex.IsMatch(column, "^[A-Za-z_][A-Za-z0-9_]*$"))
            {
                throw new ArgumentException("列名不正确：" + column);
            }
            return ToList<OutOrders>(Query("SELECT * FROM OUT_ORDERS WHERE PAT_ID = @p0 AND FLAG_INVALID = 0 AND " + column + " = @p1 ORDER BY OUT_ORDER_ID", patId, value));
        }

        public bool UpdateOutOrderForExec(decimal outOrderId, DateTime exeTime, int oldStatus, int newStatus)
        {
            // Unlike UpdateOutOrderStatus, the status must equal oldStatus exactly, so nothing is
            // updated and false comes back once the status has moved on from oldStatus.
            return Execute("UPDATE OUT_ORDERS SET ORDER_STATUS = @p3, EXE_TIME = @p1 WHERE OUT_ORDER_ID = @p0 AND ORDER_STATUS = @p2",
                outOrderId, exeTime, oldStatus, newStatus) > 0;
        }
    

        public OutOrders SelectOutOrders(decimal outOrderId)
        {
            return SelectOutOrderById(outOrderId);
        }

        public bool DeleteTempChargeByOrderId(decimal outOrderId)
        {
            return Execute("DELETE FROM OUT_ORDER_CHARGE_TMP WHERE ORDER_ID = @p0", outOrderId) >= 0;
        }

        public bool UpdateOutOrderStatus(decimal outOrderId, int orderStatus)
        {
            return Execute("UPDATE OUT_ORDERS SET ORDER_STATUS = @p1 WHERE OUT_ORDER_ID = @p0", outOrderId, orderStatus) > 0;
        }
    }
}
