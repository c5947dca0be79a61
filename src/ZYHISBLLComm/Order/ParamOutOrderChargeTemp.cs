/*
 * Input for moving one outpatient order detail into temporary charges; OutOrdersToChargeTemp
 * caches charge classes in DictChargeClass and fills OutOrderChargeTemp in place before saving it.
 */
using System.Collections.Generic;
using ZYHISModel;
using ZYHISModel.DICT;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 门诊医嘱明细转入临时收费的参数
    /// </summary>
    public class ParamOutOrderChargeTemp
    {
        /// <summary>
        /// Reusing one instance across details keeps the charge-class cache, so each class is read
        /// from the database once.
        /// </summary>
        public ParamOutOrderChargeTemp()
        {
            DictChargeClass = new Dictionary<int, ChargeClassFull>();
            OutOrderChargeTemp = new OutOrderChargeTmp();
        }

        public decimal OutOrderId { get; set; }

        public OutOrders OutOrder { get; set; }

        /// <summary>
        /// 明细所用的费别
        /// </summary>
        public Dictionary<int, ChargeClassFull> DictChargeClass { get; set; }

        /// <summary>
        /// 调用方给的优惠设置（IsCanReGetPrefer、PreferAmount1）
        /// </summary>
        public OutOrderChargeTmp OutOrderChargeTemp { get; set; }
    }
}
