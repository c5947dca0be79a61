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

        /// <summary>
        /// 按优惠类别（1、2、3）分的优惠金额
        /// </summary>
        public decimal PreferAmount1 { get; set; }

        public decimal PreferAmount2 { get; set; }

        public decimal PreferAmount3 { get; set; }
    }
}
