/*
 * Holds one payment against a trade order, joined to it by TradeId. Nothing here limits how many
 * payment rows share one TradeId.
 */
using System;

namespace ZYHISModel.OUT
{
    /// <summary>
    /// 交易订单的一笔支付（表 TRADE_PAY_RECORD）
    /// </summary>
    public class TradePayRecord
    {
        public decimal TradePayId { get; set; }

        public decimal TradeId { get; set; }

        public int PayTypeId { get; set; }

        public int SysUsageId { get; set; }

        public decimal Amount { get; set; }

        /// <summary>
        /// 平台流水号
        /// </summary>
        public string BusinessNo { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
