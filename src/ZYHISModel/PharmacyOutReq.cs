/*
 * Holds one dispensing request from an invoice to a pharmacy. It names the patient, drug charge,
 * quantity and prescription type, and links to the order line and to the dispense record.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 门诊发药请求（表 PHARMACY_OUT_REQ）
    /// </summary>
    public class PharmacyOutReq
    {
        public decimal ReqId { get; set; }

        public decimal InvoiceId { get; set; }

        public decimal OutPatId { get; set; }

        public string PharmacyId { get; set; }

        public decimal DrugChargeId { get; set; }

        public decimal Quantity { get; set; }

        public string PrescriptionType { get; set; }

        /// <summary>
        /// ReqTime is non-nullable and reads DateTime.MinValue unless it is set.
        /// </summary>
        public DateTime ReqTime { get; set; }

        /// <summary>
        /// 门诊医嘱明细ID（OUT_ORDER_ID）
        /// </summary>
        public decimal OrderId { get; set; }

        /// <summary>
        /// 发药记录ID
        /// </summary>
        public decimal OutRecordId { get; set; }
    }
}
