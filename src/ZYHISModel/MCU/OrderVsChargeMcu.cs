/*
 * Carries one pushed order-to-pricing link and converts it with ToOrderVsCharge.
 */
namespace ZYHISModel.MCU
{
    /// <summary>
    /// 医疗社区平台推送的中心医嘱与计价项目关系
    /// </summary>
    public class OrderVsChargeMcu
    {
        public decimal OrderId { get; set; }

        public decimal ChargeId { get; set; }

        public decimal Quantity { get; set; }

        /// <summary>
        /// 转为本地医嘱计价关系（ID 仍为中心ID）
        /// </summary>
        public OrderVsCharge ToOrderVsCharge()
        {
            // A zero Quantity becomes 1, so a link pushed with 0 yields 1 while 2.5 stays 2.5;
            // negative values pass through unchanged.
            return new OrderVsCharge { OrderId = OrderId, ChargeId = ChargeId, Quantity = Quantity == 0 ? 1 : Quantity };
        }
    }
}
