/*
 * Describes one payment method's share of a deposit: its pay type, amount, card code and
 * transaction number.
 */
namespace ZYHISModel
{
    /// <summary>
    /// 住院押金的一种支付方式（表 PREPAY_PAYMENT_RECORD）
    /// </summary>
    public class PrepayPaymentRecord
    {
        public int PayTypeId { get; set; }

        public decimal Amount { get; set; }

        public string CardCode { get; set; }

        /// <summary>
        /// 支付业务流水号
        /// </summary>
        public string BusinessNo { get; set; }
    }
}
