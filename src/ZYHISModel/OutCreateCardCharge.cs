/*
 * Lists a charge item available when a card is created, with its quantity. AutoSelected is stored
 * as a decimal, so callers compare it with 1 rather than testing it as a bool.
 */
namespace ZYHISModel
{
    /// <summary>
    /// 建卡时可收的费用项（表 OUT_CREATE_CARD_CHARGE）
    /// </summary>
    public class OutCreateCardCharge
    {
        public decimal AutoId { get; set; }

        public decimal ChargeId { get; set; }

        public string ChargeName { get; set; }

        public decimal Quantity { get; set; }

        /// <summary>
        /// 1 建卡时自动收取
        /// </summary>
        public decimal AutoSelected { get; set; }
    }
}
