namespace ZYHISBLLComm.Charge
{
    /// <summary>
    /// 移动支付退款、退款查询的结果
    /// </summary>
    public class MobileRefundResponse
    {
        /// <summary>
        /// 1 已退款 0 失败 999 出错
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// Message text returned with the result; read Status for the outcome.
        /// </summary>
        public string Msg { get; set; }

        /// <summary>
        /// Separate from RefundId, which holds the platform's refund serial number.
        /// </summary>
        public string RefundNo { get; set; }

        public decimal RefundFee { get; set; }

        /// <summary>
        /// 平台的退款流水号
        /// </summary>
        public string RefundId { get; set; }
    }
}
