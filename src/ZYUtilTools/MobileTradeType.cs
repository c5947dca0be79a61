namespace ZYUtilTools
{
    /// <summary>
    /// 移动支付交易类型（MOBILE_PAYMENT_RECORD.TRADE_TYPE）
    /// </summary>
    public enum MobileTradeType
    {
        /// <summary>
        /// 收款
        /// </summary>
        TradeAmount = 1
    }
}
