namespace ZYUtilTools
{
    /// <summary>
    /// 移动支付交易记录的支付方式（MOBILE_PAYMENT_RECORD.PAY_TYPE）
    /// </summary>
    public enum PaymentType
    {
        /// <summary>
        /// 现金（院内收款）
        /// </summary>
        Cash = 1
    }
}
