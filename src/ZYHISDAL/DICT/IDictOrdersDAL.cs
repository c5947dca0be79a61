using System.Collections.Generic;
using ZYHISModel;
using ZYHISModel.MCU;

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

        /// <summary>
        /// 中心医嘱（ID 逗号相隔）在各院区对照的本地医嘱（表 ORDER_VS_MCU_ORDERS）
        /// </summary>
        IList<OrderVsMcuOrders> SelectOrderVsMcuOrders(string centerOrderIds);

        /// <summary>
        /// 中心计价项目（ID 逗号相隔）在各院区对照的本地计价项目（表 CHARGE_VS_MCU_CHARGES）
        /// </summary>
        IList<ChargeVsMcuCharges> SelectChargeVsMcuCharges(string centerChargeIds);

        bool InsertOrderVsMcuOrders(OrderVsMcuOrders item);

        bool InsertChargeVsMcuCharges(ChargeVsMcuCharges item);
    }
}
