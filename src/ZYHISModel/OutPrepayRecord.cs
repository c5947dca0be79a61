/*
 * Holds one prepayment row as plain properties: which patient, card and account, the amount and
 * the cashier. It also holds three separate tally stamps, each a time and a serial, for cashier,
 * department and finance.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 门诊预交金（就诊卡充值、退费、冲账）记录（表 OUT_PREPAY_RECORD）
    /// </summary>
    public class OutPrepayRecord
    {
        public decimal OutPrepayId { get; set; }

        public decimal PatId { get; set; }

        public decimal CardId { get; set; }

        public decimal PatAccountId { get; set; }

        public string HospitalId { get; set; }

        /// <summary>
        /// 预交金单号
        /// </summary>
        public string PrepayCode { get; set; }

        /// <summary>
        /// 类型：1 充值 3 退费 4 冲账（作废）
        /// </summary>
        public int PrepayType { get; set; }

        /// <summary>
        /// 资金属性
        /// </summary>
        public int PrepayProp { get; set; }

        /// <summary>
        /// Nothing in this class ties the sign or size of Amount to PrepayType, so callers must
        /// keep the two consistent.
        /// </summary>
        public decimal Amount { get; set; }

        public string CasherId { get; set; }

        public string CasherDeptId { get; set; }

        public DateTime CreateTime { get; set; }

        public bool IsSettle { get; set; }

        /// <summary>
        /// 被冲账的原记录，-1 无
        /// </summary>
        public decimal PrepayIdBack { get; set; }

        /// <summary>
        /// Each tally is a time and serial pair. The DateTime fields are non-nullable, so a row
        /// that was never tallied reads DateTime.MinValue unless it is set.
        /// </summary>
        public DateTime TallyTime { get; set; }

        public decimal TallySerial { get; set; }

        public DateTime TallyTimeDept { get; set; }

        public decimal TallySerialDept { get; set; }

        public DateTime TallyTimeFinance { get; set; }

        public decimal TallySerialFinance { get; set; }

        public int WorkStationId { get; set; }
    }
}
