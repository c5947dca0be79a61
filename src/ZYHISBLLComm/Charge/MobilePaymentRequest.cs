namespace ZYHISBLLComm.Charge
{
    /// <summary>
    /// 移动支付（付款码）收款、查询与撤销的请求（JSON 的键即属性名）
    /// </summary>
    public class MobilePaymentRequest
    {
        /// <summary>
        /// 1 支付宝 2 微信
        /// </summary>
        public int PayTypeCode { get; set; }

        /// <summary>
        /// 付款码
        /// </summary>
        public string AuthCode { get; set; }

        public decimal OperatorId { get; set; }

        /// <summary>
        /// 院内交易号
        /// </summary>
        public string TradeNoHIS { get; set; }

        /// <summary>
        /// 商品描述
        /// </summary>
        public string Body { get; set; }

        public decimal TotalFee { get; set; }

        /// <summary>
        /// 院区在支付平台的商户号
        /// </summary>
        public string HosIdVsAliWechat { get; set; }

        public string OutPatId { get; set; }

        /// <summary>
        /// 业务类型（5 门诊缴费）与业务内容（如临时收费ID）
        /// </summary>
        public string BussinessCode { get; set; }

        public string BussinessInfo { get; set; }
    }
}
