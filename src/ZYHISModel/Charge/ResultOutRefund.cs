namespace ZYHISModel.Charge
{
    /// <summary>
    /// 门诊退费（重开发票）的结果
    /// </summary>
    public class ResultOutRefund
    {
        public bool IsSucess { get; set; }

        /// <summary>
        /// 要打印的新发票ID（逗号分隔）
        /// </summary>
        public string PrintInvoiceIdList { get; set; }
    }
}
