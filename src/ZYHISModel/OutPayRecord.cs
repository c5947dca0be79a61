/*
 * Holds one payment line against an invoice: the pay type, the amount and when it was recorded,
 * with no logic of its own.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 门诊发票的一笔支付（表 OUT_CHARGE_PAY，AutoId 为 PAY_ID）
    /// </summary>
    public class OutPayRecord
    {
        public decimal AutoId { get; set; }

        public decimal InvoiceId { get; set; }

        public int PayTypeId { get; set; }

        public decimal Amount { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
