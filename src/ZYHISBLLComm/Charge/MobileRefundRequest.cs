namespace ZYHISBLLComm.Charge
{
    /// <summary>
    /// 移动支付退款、退款查询的请求（JSON 的键即属性名）
    /// </summary>
    public class MobileRefundRequest
    {
        /// <summary>
        /// 原交易的院内交易号
        /// </summary>
        public string TradeNoHIS { get; set; }

        /// <summary>
        /// 退款单号：退款时为空则新取
        /// </summary>
        public string RefundNo { get; set; }

        public decimal RefundFee { get; set; }

        public decimal OperatorId { get; set; }

        public string HosIdVsAliWechat { get; set; }

        /// <summary>
        /// 平台的应答原文（记日志用）
        /// </summary>
        public string ResponseStr { get; set; }
    }
}
