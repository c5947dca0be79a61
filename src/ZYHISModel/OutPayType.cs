namespace ZYHISModel
{
    /// <summary>
    /// 门诊支付方式（表 PAY_TYPE）
    /// </summary>
    public class OutPayType : IDict
    {
        public decimal Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// 系统用途（SYS_USAGE_ID）：1 现金 2 临时收款 3 银行卡 …
        /// </summary>
        public int UsageType { get; set; }
    }
}
