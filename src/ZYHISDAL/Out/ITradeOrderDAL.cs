using ZYHISModel.OUT;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 交易订单（表 TRADE_ORDER；发票明细的 TRADE_ID 指向它）
    /// </summary>
    public interface ITradeOrderDAL
    {
        bool InsertTradeOrder(TradeOrder model);

        /// <summary>
        /// 发票明细归入订单
        /// </summary>
        bool UpdateTradeIdForInvoiceDetailId(decimal invoiceDetailId, decimal tradeId);
    }
}
