/*
 * Holds one outpatient trade order: its code, type and status, the patient and charge class, the
 * receivable and preferential amounts, tally and invalidation details, back-trade links and
 * settlement options. Payment rows in TradePayRecord point back to it by TradeId. Status and type
 * are plain ints with no checks here.
 */
using System;

namespace ZYHISModel.OUT
{
    /// <summary>
    /// 交易订单（表 TRADE_ORDER）
    /// </summary>
    public class TradeOrder
    {
        public decimal TradeId { get; set; }

        /// <summary>
        /// 订单号：时间加序号
        /// </summary>
        public string TradeCode { get; set; }

        /// <summary>
        /// 1 门诊收费
        /// </summary>
        public int TradeType { get; set; }

        /// <summary>
        /// 1 待支付 2 已取消 3 已支付 4 已结算
        /// </summary>
        public int TradeStatus { get; set; }

        public decimal OutPatId { get; set; }

        public int ChargeClassId { get; set; }

        public DateTime CreateTime { get; set; }

        public string OperatorId { get; set; }

        public string OperatorDeptId { get; set; }

        /// <summary>
        /// 应收金额
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// Stored apart from Amount, and nothing here subtracts it, so any net amount due must be
        /// worked out by the caller.
        /// </summary>
        public decimal PreferentialAmount { get; set; }

        public decimal TallySerial { get; set; }

        public DateTime TallyTime { get; set; }

        /// <summary>
        /// Non-nullable, so an order that was never invalidated reads DateTime.MinValue rather than
        /// null.
        /// </summary>
        public DateTime InvalidTime { get; set; }

        public string InvalidReason { get; set; }

        public int TradeBackCount { get; set; }

        public decimal TradeBackId { get; set; }

        public bool TradeClass { get; set; }

        public int TradeSettleType { get; set; }

        public int TradeProp { get; set; }

        /// <summary>
        /// 按执行科室（诊间）结算
        /// </summary>
        public bool IsExecDepeSettle { get; set; }

        public bool IsNet { get; set; }

        public string Memo { get; set; }
    }
}
