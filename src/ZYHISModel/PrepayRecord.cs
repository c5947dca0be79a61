using System;

namespace ZYHISModel
{
    /// <summary>
    /// 住院预交金（押金）记录（表 PREPAY_RECORD）
    /// </summary>
    public class PrepayRecord
    {
        public decimal PrepayId { get; set; }

        public decimal PatInHosId { get; set; }

        public decimal InPatId { get; set; }

        /// <summary>
        /// 押金单号
        /// </summary>
        public string PrepayCode { get; set; }

        /// <summary>
        /// 单号前缀序号（押金单号为它开头的 10 位数字）
        /// </summary>
        public int OrderNo { get; set; }

        /// <summary>
        /// 类型：1 交押金 4 作废
        /// </summary>
        public int PrepayType { get; set; }

        public decimal Amount { get; set; }

        /// <summary>
        /// false 预交 true 结算
        /// </summary>
        public bool IsSettle { get; set; }

        /// <summary>
        /// 被作废的原记录，-1 无
        /// </summary>
        public decimal PrepayIdBack { get; set; }

        public string CasherId { get; set; }

        public string CasherDeptId { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 结算ID，-1 未结算（不存）
        /// </summary>
        public decimal SettleId { get; set; }

        /// <summary>
        /// 日结序号，-1 未日结（不存）
        /// </summary>
        public decimal TallySerial { get; set; }
    }
}
