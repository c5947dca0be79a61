/*
 * Carries one pushed pair of a main and a child pricing item with a measure count, and
 * ToChargeGroup copies all three values unchanged into a local ChargeGroup.
 */
namespace ZYHISModel.MCU
{
    /// <summary>
    /// 医疗社区平台推送的中心计价项目组（主项目与子项目）
    /// </summary>
    public class ChargeGroupMcu
    {
        public decimal ChargePriceId { get; set; }

        public decimal ChildPriceId { get; set; }

        public decimal MeasureNum { get; set; }

        /// <summary>
        /// 转为本地计价项目组（ID 仍为中心ID）
        /// </summary>
        public ChargeGroup ToChargeGroup()
        {
            return new ChargeGroup { ChargePriceId = ChargePriceId, ChildPriceId = ChildPriceId, MeasureNum = MeasureNum };
        }
    }
}
