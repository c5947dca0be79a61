/*
 * A plain price-item record with no logic. It has both PackageUnitId and MeasureUnitId, each an
 * int, and nothing here keeps them consistent with each other or with PackageUnitName.
 */
namespace ZYHISModel
{
    /// <summary>
    /// 药品价格，即药品的收费项目（表 DRUG_PRICE）
    /// </summary>
    public class DrugPrice
    {
        public decimal DrugPriceId { get; set; }

        public decimal DrugSpecId { get; set; }

        public string ChargeCode { get; set; }

        public string ChargeName { get; set; }

        public string Spec { get; set; }

        public int PackageUnitId { get; set; }

        public string PackageUnitName { get; set; }

        /// <summary>
        /// Decimal, so price arithmetic avoids binary floating-point rounding.
        /// </summary>
        public decimal Price { get; set; }
    

        /// <summary>
        /// 药品ID（取自规格）
        /// </summary>
        public decimal DrugId { get; set; }

        /// <summary>
        /// 最小单位规格
        /// </summary>
        public string MinSpec { get; set; }

        /// <summary>
        /// 计量（包装）单位ID
        /// </summary>
        public int MeasureUnitId { get; set; }
    }
}
