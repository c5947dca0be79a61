namespace ZYUtilTools
{
    /// <summary>
    /// 移动支付交易对应的单据类型（NET_PAYMENT_VS_INVOICE.INVOICE_TYPE）
    /// </summary>
    public enum MobileTradePayOut
    {
        /// <summary>
        /// 门诊发票
        /// </summary>
        INVOICE = 1
    }
}
