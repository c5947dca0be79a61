/*
 * Holds one line of an outpatient invoice. The line is tied to its invoice by InvoiceId and to the
 * patient, card, order and charge item. It carries price and quantity, the amount with its
 * preferential, insurance and collected parts, the doctor and departments, execution and reversal
 * flags, and a ledger record link. FlagExec and IsExec expose one stored value.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 门诊发票明细（表 OUT_CHARGE_CURE）：收费时由门诊临时收费转来
    /// </summary>
    public class OutChargeCure
    {
        public decimal InvoiceDetailId { get; set; }

        public decimal InvoiceId { get; set; }

        public decimal OutPatId { get; set; }

        public decimal CardId { get; set; }

        public decimal OrderId { get; set; }

        public decimal ChargeId { get; set; }

        public int ChargeType { get; set; }

        public decimal Price { get; set; }

        public decimal Quantity { get; set; }

        public decimal Amount { get; set; }

        public decimal PreferentialAmount { get; set; }

        /// <summary>
        /// Amount, PreferentialAmount, MedInsuranceAmount and GetAmount are separate fields. The
        /// class derives none of them from the others, so changing one leaves the rest unchanged.
        /// </summary>
        public decimal MedInsuranceAmount { get; set; }

        public decimal GetAmount { get; set; }

        public string DocSysId { get; set; }

        public string BillDeptId { get; set; }

        public string ExeDeptId { get; set; }

        /// <summary>
        /// 自负比例（%）
        /// </summary>
        public decimal SelfBurdenRatio { get; set; }

        /// <summary>
        /// 收费类型（11 体检）
        /// </summary>
        public decimal Id1 { get; set; }

        /// <summary>
        /// 体检：组合项目编码
        /// </summary>
        public string Col1 { get; set; }

        /// <summary>
        /// 是否已执行
        /// </summary>
        public bool FlagExec { get; set; }

        public string HospitalId { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 记账的账本记录
        /// </summary>
        public decimal AccountRecordsId { get; set; }

        /// <summary>
        /// 冲销明细
        /// </summary>
        public bool IsUndo { get; set; }

        /// <summary>
        /// 同 FlagExec
        /// </summary>
        public bool IsExec
        {
            // FlagExec is the only stored flag; IsExec reads and writes it, so setting either name
            // changes both.
            get { return FlagExec; }
            set { FlagExec = value; }
        }
    }
}
