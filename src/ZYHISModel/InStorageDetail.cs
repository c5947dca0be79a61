/*
 * Holds one drug line of a stock-in document, linked to its header by InStorageId and carrying
 * batch, expiry, quantity and purchase and retail prices. ProductionDate is nullable while
 * ExpireDate is not, so an unknown production date stays null but an unset expiry reads
 * DateTime.MinValue.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 入库单明细（表 IN_STORAGE_DETAIL）
    /// </summary>
    public class InStorageDetail
    {
        public decimal DetailId { get; set; }

        public decimal InStorageId { get; set; }

        public decimal DrugSpecId { get; set; }

        public int PackageUnitId { get; set; }

        public string BatchNo { get; set; }

        public DateTime ExpireDate { get; set; }

        public decimal ProducAreaId { get; set; }

        public decimal Quantity { get; set; }

        public decimal PurchasePrice { get; set; }

        public decimal RetailPrice { get; set; }

        public string ApprovalNo { get; set; }

        public DateTime? ProductionDate { get; set; }

        /// <summary>
        /// 外来单据的明细ID
        /// </summary>
        public string DataSourceId { get; set; }

        /// <summary>
        /// 退库时所退的库存（PHARMACY_DRUG_STOCK.ID）
        /// </summary>
        public decimal AbatementFromId { get; set; }

        /// <summary>
        /// 药品规格的每包装数量（DRUG_SPEC，不存）
        /// </summary>
        public decimal AmountPerPackage { get; set; }
    }
}
