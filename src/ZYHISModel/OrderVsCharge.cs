/*
 * Links an order to a priced charge item with a quantity and a price, plus a flag about modifying
 * that price.
 */
namespace ZYHISModel
{
    /// <summary>
    /// 医嘱计价关系（表 ORDER_VS_CHARGE）
    /// </summary>
    public class OrderVsCharge
    {
        public decimal OrderId { get; set; }

        public decimal ChargeId { get; set; }

        public decimal Quantity { get; set; }

        public decimal Price { get; set; }

        public bool IsPriceModi { get; set; }
    }
}
