namespace ZYHISModel
{
    /// <summary>
    /// 计价项目组：主项目与子项目及子项目数量（表 CHARGE_PRICE_CHILD，数量为 CHILD_AMOUNT）
    /// </summary>
    public class ChargeGroup
    {
        public decimal ChargePriceId { get; set; }

        public decimal ChildPriceId { get; set; }

        public decimal MeasureNum { get; set; }

        /// <summary>
        /// 子项目数量（同 MeasureNum）
        /// </summary>
        public decimal ChildAmount
        {
            get { return MeasureNum; }
            set { MeasureNum = value; }
        }

        /// <summary>
        /// 子项目单价（取自其收费项目）
        /// </summary>
        public decimal ChildPrice { get; set; }
    }
}
