/*
 * Records one inpatient drug refund: the patient and hospital stay, the bill line and dispensing
 * detail it relates to, the quantity and money involved, and who applied, checked and confirmed it
 * and when. Method, result and status are stored as plain integer properties, and the nested enums
 * name a few values without being the types of those properties, so callers compare the ints
 * through casts.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 住院退药记录（表 IN_REFUND_RECORD）
    /// </summary>
    public class InRefundRecord
    {
        /// <summary>
        /// RefundId identifies this record, while InBillId and DispenseDetailId point at the bill
        /// line and dispensing detail this refund relates to.
        /// </summary>
        public decimal RefundId { get; set; }

        public decimal InPatId { get; set; }

        public decimal PatInHosId { get; set; }

        public string WardId { get; set; }

        public decimal Quantity { get; set; }

        /// <summary>
        /// 收费项目ID（DRUG_PRICE_ID）
        /// </summary>
        public decimal ChargePriceId { get; set; }

        public decimal Price { get; set; }

        public int ChargeUnit { get; set; }

        public decimal InBillId { get; set; }

        public decimal DispenseDetailId { get; set; }

        public string ChargePriceName { get; set; }

        public string ChargeUnitName { get; set; }

        public string Spec { get; set; }

        /// <summary>
        /// 退药方式：1 退药 2 拒收 3 发药拒收
        /// </summary>
        public int RefundType { get; set; }

        /// <summary>
        /// 退药结果类型：1 药师确认 2 护士确认 3 医生确认
        /// </summary>
        public int RefundSureType { get; set; }

        /// <summary>
        /// 退药状态：6 已申请 7 已退药
        /// </summary>
        public int RefundStatus { get; set; }

        /// <summary>
        /// 执行科室（发药药房）
        /// </summary>
        public string ExecDeptId { get; set; }

        public decimal DispenseClassId { get; set; }

        public string DocId { get; set; }

        public DateTime ApplyTime { get; set; }

        /// <summary>
        /// Amount, GetAmount and PreferAmount are held separately, and this class does not derive
        /// any of them from another or from Price times Quantity.
        /// </summary>
        public decimal Amount { get; set; }

        public decimal GetAmount { get; set; }

        public decimal PreferAmount { get; set; }

        public string NurseDeptId { get; set; }

        public string NurseId { get; set; }

        public string HospitalId { get; set; }

        /// <summary>
        /// 药师校对人
        /// </summary>
        public string AffirmId { get; set; }

        /// <summary>
        /// AffirmTime and ExecAffirmTime are non-nullable, so a refund not yet confirmed reads
        /// DateTime.MinValue unless the caller sets a value.
        /// </summary>
        public DateTime AffirmTime { get; set; }

        public string ExecAffirmId { get; set; }

        public DateTime ExecAffirmTime { get; set; }

        /// <summary>
        /// RefundExecdeptsure is an integer code kept apart from the boolean FlagVerify, and
        /// nothing here ties the two together.
        /// </summary>
        public int RefundExecdeptsure { get; set; }

        public string RefundReason { get; set; }

        /// <summary>
        /// 是否须核实（执行科室确认走药）
        /// </summary>
        public bool FlagVerify { get; set; }

        /// <summary>
        /// 退费方式
        /// </summary>
        public enum RefundTypeEnum
        {
            /// <summary>
            /// 护士申请退费
            /// </summary>
            NurseApp = 2
        }

        /// <summary>
        /// 退费结果类型
        /// </summary>
        public enum RefundSureTypeEnum
        {
            /// <summary>
            /// 冲销费用
            /// </summary>
            NegativeCharge = 2
        }

        /// <summary>
        /// 退费状态：申请即确认、写冲销费用的两种
        /// </summary>
        public enum RefundStatusEnum
        {
            /// <summary>
            /// 可直接冲销
            /// </summary>
            CanCancelCharge = 2,

            /// <summary>
            /// 已确认退费
            /// </summary>
            PharmacyPass = 7
        }
    }
}
