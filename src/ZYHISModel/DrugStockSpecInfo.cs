/*
 * A read-side record with no logic. Its first ten properties match DrugStorageInfo by name and
 * type, and it adds two stock figures, StockVirtual and StockAmount. These are independent values
 * that nothing here reconciles or limits.
 */
namespace ZYHISModel
{
    /// <summary>
    /// 药品规格的药品与科室库存：按规格开药时的信息，医疗社区查询的包装规格、包装单位、虚库存与实际库存
    /// </summary>
    public class DrugStockSpecInfo
    {
        public decimal DrugId { get; set; }

        public string DrugCode { get; set; }

        public string DrugName { get; set; }

        public int ChargeType { get; set; }

        /// <summary>
        /// Decimal, so price arithmetic avoids binary floating-point rounding.
        /// </summary>
        public decimal CurrentPrice { get; set; }

        public string PackageSpec { get; set; }

        public string PackageUnit { get; set; }

        public string DoseUnitName { get; set; }

        /// <summary>
        /// 每最小单位的剂量
        /// </summary>
        public decimal DosePerUnit { get; set; }

        /// <summary>
        /// 每包装的最小单位数
        /// </summary>
        public decimal AmountPerPackage { get; set; }

        /// <summary>
        /// 科室虚库存（包装单位）
        /// </summary>
        public decimal StockVirtual { get; set; }

        /// <summary>
        /// 实际库存（包装单位）
        /// </summary>
        public decimal StockAmount { get; set; }
    }
}
