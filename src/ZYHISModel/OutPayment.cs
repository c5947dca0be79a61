namespace ZYHISModel
{
    /// <summary>
    /// 一种支付方式的收款
    /// </summary>
    public class OutPayment
    {
        /// <summary>
        /// 支付方式ID（PAY_TYPE）
        /// </summary>
        public int PayType { get; set; }

        /// <summary>
        /// 支付方式的系统用途
        /// </summary>
        public int UsageType { get; set; }

        /// <summary>
        /// 支付方式的附加编码（支付宝、微信、银联的细分）
        /// </summary>
        public int PayTypePal { get; set; }

        /// <summary>
        /// 卡号或交易流水号
        /// </summary>
        public string CardNo { get; set; }

        /// <summary>
        /// 收款金额
        /// </summary>
        public decimal InAmount { get; set; }

        /// <summary>
        /// 找零金额
        /// </summary>
        public decimal OutAmount { get; set; }

        /// <summary>
        /// 是否打印在发票上
        /// </summary>
        public bool IsInvoicePrint { get; set; }

        /// <summary>
        /// 支付已记下（如订单的平台支付），结算时不再收取
        /// </summary>
        public bool IsAlreadySave { get; set; }

        public string Memo { get; set; }
    }
}
