/*
 * Holds one drug line of an outpatient invoice. The line is linked to its invoice by InvoiceId, to
 * the patient and priced drug, and to the outpatient order detail through OrderId. It carries
 * price, quantity, the number of doses and the amount with its preferential, insurance and
 * collected parts. It also has the ledger record, a reversal flag and a flag for whether the drug
 * was dispensed.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 门诊发票的药品明细（表 OUT_CHARGE_MED）
    /// </summary>
    public class OutChargeMed
    {
        public decimal InvoiceDetailId { get; set; }

        public decimal InvoiceId { get; set; }

        public decimal OutPatId { get; set; }

        public decimal ChargeId { get; set; }

        public decimal Price { get; set; }

        /// <summary>
        /// Quantity and SetCount are separate decimals, and nothing here multiplies one by the
        /// other.
        /// </summary>
        public decimal Quantity { get; set; }

        /// <summary>
        /// 付数
        /// </summary>
        public decimal SetCount { get; set; }

        public decimal Amount { get; set; }

        public decimal PreferentialAmount { get; set; }

        public decimal MedInsuranceAmount { get; set; }

        public decimal GetAmount { get; set; }

        /// <summary>
        /// 记账的账本记录
        /// </summary>
        public decimal AccountRecordsId { get; set; }

        /// <summary>
        /// 冲销明细
        /// </summary>
        public bool IsUndo { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 门诊医嘱明细（OUT_ORDER_ID）
        /// </summary>
        public decimal OrderId { get; set; }

        /// <summary>
        /// 是否已执行（发药）
        /// </summary>
        public bool IsExec { get; set; }
    }
}
