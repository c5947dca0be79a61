/*
 * Carries one charge item's id, unit price, quantity and patient type, the inputs for working out
 * its discount.
 */
namespace ZYHISModel
{
    /// <summary>
    /// 求单个收费项目优惠的入参
    /// </summary>
    public class PreferentialSingleItemModel
    {
        public decimal ItemId { get; set; }

        public decimal Price { get; set; }

        public decimal Quantity { get; set; }

        public int PatTypeId { get; set; }
    }
}
