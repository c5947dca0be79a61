/*
 * Holds one stock batch for a department: the drug spec, package unit, batch number, expiry,
 * purchase price and quantity on hand.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 科室药品库存，一批一行（表 PHARMACY_DRUG_STOCK）
    /// </summary>
    public class PharmacyDrugStock
    {
        public decimal Id { get; set; }

        public string DeptId { get; set; }

        public string HospitalId { get; set; }

        public decimal DrugStockIdSpec { get; set; }

        public int PackageUnitId { get; set; }

        public string BatchNo { get; set; }

        public DateTime ExpireDate { get; set; }

        public decimal PurchasePrice { get; set; }

        public decimal Quantity { get; set; }

        public string ApprovalNo { get; set; }

        /// <summary>
        /// ProductionDate is the only nullable date in this class, so an unknown production date is
        /// null, while an unset ExpireDate reads DateTime.MinValue.
        /// </summary>
        public DateTime? ProductionDate { get; set; }

        public decimal ProducAreaId { get; set; }

        /// <summary>
        /// 供货厂家
        /// </summary>
        public decimal FirmId { get; set; }
    }
}
