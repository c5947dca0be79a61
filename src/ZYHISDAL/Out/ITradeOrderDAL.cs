using System;
using System.Collections.Generic;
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

        /// <summary>
        /// 按订单ID取订单，没有时为 null
        /// </summary>
        TradeOrder SelectTradeOrder(decimal tradeId);

        /// <summary>
        /// 按 TRADE_ID 改写订单
        /// </summary>
        bool UpdateTradeOrder(TradeOrder model);

        /// <summary>
        /// 订单的发票（其明细归入订单的），按发票ID排
        /// </summary>
        IList<decimal> SelectInvoiceIdsByTradeId(decimal tradeId);

        /// <summary>
        /// 订单中状态为 fromStatus 的发票改为 toStatus；有改到的为 true
        /// </summary>
        bool UpdateInvoiceStatusByTradeId(decimal tradeId, int fromStatus, int toStatus);

        /// <summary>
        /// 待结算（2）的订单发票结算为正常（0）：记结算（收费）时间与医保（平台）结算单号；有改到的为 true
        /// </summary>
        bool SettleInvoice(decimal invoiceId, DateTime settleTime, string networkBillNo);

        /// <summary>
        /// 订单的发票明细置为已执行；有改到的为 true
        /// </summary>
        bool UpdateFlagExecByTradeId(decimal tradeId);
    }
}
