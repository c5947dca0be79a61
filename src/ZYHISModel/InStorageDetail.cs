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
    }
}
