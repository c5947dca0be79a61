namespace ZYHISModel
{
    /// <summary>
    /// 单个收费项目的优惠结果
    /// </summary>
    public class PreferentialReturnValue
    {
        /// <summary>
        /// 金额（优惠前）
        /// </summary>
        public decimal Amount { get; set; }

        public decimal TotalPreferAmount { get; set; }

        /// <summary>
        /// 应收 = 金额 - 优惠
        /// </summary>
        public decimal GetAmount { get; set; }
    }
}
