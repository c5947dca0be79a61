namespace ZYHISModel.OUT
{
    /// <summary>
    /// 交易订单的一笔支付（表 TRADE_PAY_RECORD）
    /// </summary>
    public class TradePayRecord
    {
        public decimal TradePayId { get; set; }

        public decimal TradeId { get; set; }
    }
}
