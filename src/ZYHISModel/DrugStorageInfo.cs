/*
 * Has the same ten properties as DrugStockSpecInfo, by name and type, but without its two stock
 * figures. Neither type derives from the other, so values must be copied one field at a time.
 */
namespace ZYHISModel
{
    /// <summary>
    /// 按库存批次开药时的药品与科室库存
    /// </summary>
    public class DrugStorageInfo
    {
        public decimal DrugId { get; set; }

        public string DrugCode { get; set; }

        public string DrugName { get; set; }

        public int ChargeType { get; set; }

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
    }
}
