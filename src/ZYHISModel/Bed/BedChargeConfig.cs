namespace ZYHISModel.Bed
{
    /// <summary>
    /// 床位费用设置（表 BED_CHARGE_CONFIG）：床位按日收取的计价项目
    /// </summary>
    public class BedChargeConfig
    {
        public decimal AutoId { get; set; }

        public int BedId { get; set; }

        public decimal ChargePriceId { get; set; }

        public decimal Price { get; set; }

        /// <summary>
        /// 在床时收取（存于 FLAG_IN）
        /// </summary>
        public bool IsIn { get; set; }

        /// <summary>
        /// 包床时收取（存于 FLAG_CONTRACT）
        /// </summary>
        public bool IsContract { get; set; }

        /// <summary>
        /// 已启用收费（存于 FLAG_BEGIN_CHARGE）
        /// </summary>
        public bool IsBeginCharge { get; set; }
    }
}
