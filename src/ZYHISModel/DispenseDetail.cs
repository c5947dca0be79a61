/*
 * A plain record with no behaviour that mixes decimal id fields, quantity and price values, and
 * text descriptors of the drug. Each one starts at zero, null, false or DateTime.MinValue until it
 * is filled.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 发药明细（表 DISPENSE_DETAIL）：一批一行，退药为负数
    /// </summary>
    public class DispenseDetail
    {
        public decimal DispenseDetailId { get; set; }

        public decimal DispenseId { get; set; }

        public decimal ReqId { get; set; }

        public decimal PatInHosId { get; set; }

        public decimal InPatId { get; set; }

        public decimal InOrderId { get; set; }

        public decimal DrugChargeId { get; set; }

        public decimal StockId { get; set; }

        /// <summary>
        /// Decimal, so fractional and negative values both fit; no range is checked here.
        /// </summary>
        public decimal Quantity { get; set; }

        public decimal RefundQuantity { get; set; }

        public decimal Price { get; set; }

        public decimal InBillId { get; set; }

        public DateTime CreateTime { get; set; }

        public decimal DispenseClassId { get; set; }

        public string DrugCode { get; set; }

        public decimal DrugId { get; set; }

        public string DrugName { get; set; }

        public string DrugSpec { get; set; }

        public decimal DrugStockIdProducer { get; set; }

        public decimal OrderMainId { get; set; }

        public int OrderType { get; set; }

        public string PackageSpec { get; set; }

        /// <summary>
        /// An int id here, whereas DispenseReq.PackageUnit is a name string, so the two cannot be
        /// copied across directly.
        /// </summary>
        public int PackageUnit { get; set; }

        public string PackageUnitName { get; set; }

        public decimal ReqMainId { get; set; }

        /// <summary>
        /// Starts as DateTime.MinValue and is kept separate from CreateTime; nothing here relates
        /// the two times.
        /// </summary>
        public DateTime ReqTime { get; set; }

        /// <summary>
        /// 是否已打印
        /// </summary>
        public bool IsPrint { get; set; }
    }
}
