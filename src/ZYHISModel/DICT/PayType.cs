namespace ZYHISModel.DICT
{
    /// <summary>
    /// 支付方式（表 PAY_TYPE）
    /// </summary>
    public class PayType
    {
        /// <summary>
        /// PAY_TYPE_ID
        /// </summary>
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// 系统用途：1 现金 2 临时收款 3 银行卡 10 支付宝 11 微信 …
        /// </summary>
        public int SysUsageId { get; set; }

        /// <summary>
        /// 系统用途（同 SysUsageId）
        /// </summary>
        public int UsageType
        {
            get { return SysUsageId; }
        }
    }
}
