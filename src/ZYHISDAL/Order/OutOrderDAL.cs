using System;
using System.Collections.Generic;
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
            return Execute("UPDATE OUT_ORDERS SET ORDER_STATUS = @p0, EXE_SYS_ID = NULL, EXE_TIME = NULL WHERE OUT_ORDER_ID IN"
                + " (SELECT ORDER_ID FROM OUT_CHARGE_CURE WHERE INVOICE_DETAIL_ID IN (" + IdList(invoiceDetailIds) + "))", orderStatus) >= 0;
        }

        public bool UpdateOrderExeByInvoiceDetailIds(string invoiceDetailIds, string exeSysId, DateTime exeTime)
        {
            string ids = IdList(invoiceDetailIds);
            return Execute("UPDATE OUT_ORDERS SET EXE_SYS_ID = @p0, EXE_TIME = @p1 WHERE OUT_ORDER_ID IN (SELECT ORDER_ID FROM OUT_CHARGE_CURE WHERE INVOICE_DETAIL_ID IN ("
                + ids + ") UNION SELECT ORDER_ID FROM OUT_CHARGE_MED WHERE INVOICE_DETAIL_ID IN (" + ids + "))", exeSysId, exeTime) >= 0;
        }

        public OutOrders SelectOutOrderById(decimal outOrderId)
        {
            return First<OutOrders>(Query("SELECT * FROM OUT_ORDERS WHERE OUT_ORDER_ID = @p0", outOrderId));
        }
    }
}
