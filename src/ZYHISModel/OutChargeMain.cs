using System;

namespace ZYHISModel
{
    /// <summary>
    /// 门诊发票（表 OUT_CHARGE_MAIN）
    /// </summary>
    public class OutChargeMain
    {
        public decimal InvoiceId { get; set; }

        public decimal OutPatId { get; set; }

        public decimal CardId { get; set; }

        public int ChargeClassId { get; set; }

        /// <summary>
        /// 金额（优惠前）
        /// </summary>
        public decimal Amount { get; set; }

        public decimal PreferentialAmount { get; set; }

        public decimal MedInsuranceAmount { get; set; }

        /// <summary>
        /// 实收金额
        /// </summary>
        public decimal GetAmount { get; set; }

        /// <summary>
        /// 0 正常 1 已退（红冲）
        /// </summary>
        public int InvoiceStatus { get; set; }

        public string OperatorId { get; set; }

        public string HospitalId { get; set; }

        public DateTime ChargeTime { get; set; }
    }
}
