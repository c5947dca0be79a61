/*
 * Holds one outpatient invoice header: the patient, card and charge class, and the amount with its
 * preferential, insurance and collected parts. It also keeps the status, the invoice code and
 * type, change and received cash, the group and related invoice, the reprint count, settlement and
 * insurance bill data, and three pairs of tally time and serial. Detail rows in OutChargeCure and
 * OutChargeMed point back to it by InvoiceId.
 */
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

        /// <summary>
        /// PreferentialAmount, MedInsuranceAmount and GetAmount are stored independently, and
        /// nothing here recomputes GetAmount when a deduction changes, so callers must set them
        /// together.
        /// </summary>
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

        /// <summary>
        /// 发票号
        /// </summary>
        public string InvoiceCode { get; set; }

        /// <summary>
        /// 发票类型：1～399 门诊；冲红的负发票加 40000、50000、60000
        /// </summary>
        public int InvoiceType { get; set; }

        /// <summary>
        /// The InvoiceType ranges above are not enforced here: a value such as 12 falls inside 1 to
        /// 399, while 40012 does not.
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 找零
        /// </summary>
        public decimal ChangeAmount { get; set; }

        /// <summary>
        /// 实收
        /// </summary>
        public decimal ReceiverAmount { get; set; }

        /// <summary>
        /// 发票组
        /// </summary>
        public decimal InvoiceGroupId { get; set; }

        /// <summary>
        /// 关联的原发票
        /// </summary>
        public decimal RelationId { get; set; }

        /// <summary>
        /// 补打次数
        /// </summary>
        public int ReprintCount { get; set; }

        public DateTime SettleTime { get; set; }

        /// <summary>
        /// 医保结算单号
        /// </summary>
        public string NetworkBillNo { get; set; }

        public string OperatorDeptId { get; set; }

        public DateTime PRINT_TIME { get; set; }

        /// <summary>
        /// Three tally pairs follow: plain, Dept and Finance. Each pair is set on its own, and a
        /// time that was never set reads DateTime.MinValue.
        /// </summary>
        public DateTime TallyTime { get; set; }

        public decimal TallySerial { get; set; }

        public DateTime TallyTimeDept { get; set; }

        public decimal TallySerialDept { get; set; }

        public DateTime TallyTimeFinance { get; set; }

        public decimal TallySerialFinance { get; set; }
    }
}
