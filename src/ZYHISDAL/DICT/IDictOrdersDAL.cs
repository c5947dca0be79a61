using ZYHISModel;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 医嘱字典（表 DICT_ORDERS、ORDER_VS_CHARGE）
    /// </summary>
    public interface IDictOrdersDAL
    {
        /// <summary>
        /// 医嘱字典项，没有时为 null
        /// </summary>
        DictOrders SelectDictOrders(decimal orderId);

        bool InsertDictOrders(DictOrders dictOrders);

        bool InsertOrderVsCharge(OrderVsCharge orderVsCharge);

        /// <summary>
        /// 使用此编码的医嘱条数
        /// </summary>
        int SelectOrderCodeCount(string orderCode);

        /// <summary>
        /// 最大的数字医嘱编码，没有时为 -1
        /// </summary>
        decimal SelectMaxOrderCode();
    }
}
