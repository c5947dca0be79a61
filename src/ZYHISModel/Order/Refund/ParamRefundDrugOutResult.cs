namespace ZYHISModel.Order.Refund
{
    /// <summary>
    /// 门诊退药结果
    /// </summary>
    public class ParamRefundDrugOutResult
    {
        /// <summary>
        /// 退药结果说明
        /// </summary>
        public string MessageRes { get; set; }
    }
}
