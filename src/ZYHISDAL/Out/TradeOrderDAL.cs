using ZYHISModel.OUT;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    public class TradeOrderDAL : AbstractDAL, ITradeOrderDAL
    {
        public TradeOrderDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public bool InsertTradeOrder(TradeOrder model)
        {
            return Insert("TRADE_ORDER", model, "CREATE_TIME", System.DateTime.Now) > 0;
        }

        public bool UpdateTradeIdForInvoiceDetailId(decimal invoiceDetailId, decimal tradeId)
        {
            return Execute("UPDATE OUT_CHARGE_CURE SET TRADE_ID = @p1 WHERE INVOICE_DETAIL_ID = @p0", invoiceDetailId, tradeId) > 0;
        }
    }
}
