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
    }
}
