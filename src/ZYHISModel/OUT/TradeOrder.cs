using System;

namespace ZYHISModel.OUT
{
    /// <summary>
    /// 交易订单（表 TRADE_ORDER）
    /// </summary>
    public class TradeOrder
    {
        public decimal TradeId { get; set; }

        /// <summary>
        /// 订单号：时间加序号
        /// </summary>
        public string TradeCode { get; set; }
    }
}
