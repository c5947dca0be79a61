namespace ZYHISModel.MobilePayment
{
    /// <summary>
    /// 百灵支付平台现金退费的应答
    /// </summary>
    public class CybeNixRefundResult
    {
        public bool IsSuccess { get; set; }

        /// <summary>
        /// 平台的说明或失败原因
        /// </summary>
        public string ErrMsg { get; set; }
    }
}
