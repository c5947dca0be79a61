/*
 * Carries one centrally pushed order item, and ToDictOrders copies it into a local DictOrders.
 */
namespace ZYHISModel.MCU
{
    /// <summary>
    /// 医疗社区平台推送的中心医嘱项目
    /// </summary>
    public class DictOrdersMcu
    {
        public decimal OrderId { get; set; }

        public string OrderCode { get; set; }

        public string OrdersName { get; set; }

        public int OrderType { get; set; }

        public int OrderClass { get; set; }

        public string InputCode { get; set; }

        public string FullCode { get; set; }

        public decimal Price { get; set; }

        public string Spec { get; set; }

        public string OrderUnitName { get; set; }

        public string Memo { get; set; }

        /// <summary>
        /// 转为本地医嘱字典项（ID 仍为中心ID）
        /// </summary>
        public DictOrders ToDictOrders()
        {
            // Every pushed field is copied unchanged, while ScientOrderId and LimitSexId are fixed
            // at -1 and IsLab is always true regardless of OrderType or OrderClass; change these
            // assignments here if converted items need other values.
            return new DictOrders
            {
                OrderId = OrderId, OrderCode = OrderCode, OrdersName = OrdersName, OrderType = OrderType, OrderClass = OrderClass, InputCode = InputCode,
                FullCode = FullCode, Price = Price, Spec = Spec, OrderUnitName = OrderUnitName, Memo = Memo, ScientOrderId = -1, LimitSexId = -1,
                IsLab = true
            };
        }
    }
}
