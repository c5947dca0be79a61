namespace ZYUtilTools
{
    /// <summary>
    /// 移动支付交易状态（MOBILE_PAYMENT_RECORD.TRADE_STATUS）
    /// </summary>
    public enum MobileTradeStatus
    {
        /// <summary>
        /// 交易成功（院内业务已完成）
        /// </summary>
        Complete = 1,
        /// <summary>
        /// 已付款，院内业务办理中
        /// </summary>
        PayingComplete = 4,
        /// <summary>
        /// 已付款，院内业务失败
        /// </summary>
        PayingException = 7
    }
}
