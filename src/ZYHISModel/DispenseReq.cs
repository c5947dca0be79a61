/*
 * A settable record for one dispensing request, with no methods. Every field starts at zero, null
 * or DateTime.MinValue except IsStore, which its initializer sets to true, so a request built
 * without touching that flag counts as stock-managed. PackageUnit here is a name string, while
 * DispenseDetail.PackageUnit is an int id.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 住院发药请求（表 DISPENSE_REQ）
    /// </summary>
    public class DispenseReq
    {
        public decimal ReqId { get; set; }

        public decimal ReqMainId { get; set; }

        public decimal PatInHosId { get; set; }

        public decimal InPatId { get; set; }

        public decimal InOrderId { get; set; }

        public int OrderType { get; set; }

        public decimal DispenseClassId { get; set; }

        public string PharmacyId { get; set; }

        public string WardId { get; set; }

        public string NurseDeptId { get; set; }

        public string ClinicDeptId { get; set; }

        public decimal DrugChargeId { get; set; }

        public decimal Quantity { get; set; }

        /// <summary>
        /// Non-nullable, so an unset request time reads as DateTime.MinValue.
        /// </summary>
        public DateTime ReqTime { get; set; }

        public string FailReason { get; set; }

        public string HospitalId { get; set; }

        /// <summary>
        /// 取库存的药品（药品价格ID，库存按其规格与包装单位）
        /// </summary>
        public decimal DrugStockIdProducer { get; set; }

        /// <summary>
        /// 是否管理库存（不管理的药不减库存）
        /// </summary>
        public bool IsStore { get; set; } = true;

        /// <summary>
        /// 包装单位名称
        /// </summary>
        public string PackageUnit { get; set; }

        public decimal OrderMainId { get; set; }
    }
}
