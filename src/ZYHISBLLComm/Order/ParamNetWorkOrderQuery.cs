/*
 * Filter for querying patients' formal orders with their billing; it is a bare property bag, so
 * HosIdList is null until set, and the date bounds are passed as strings rather than DateTime.
 */
using System.Collections.Generic;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 查询患者正式医嘱及其计费的条件（空串、-1 为不限）
    /// </summary>
    public class ParamNetWorkOrderQuery
    {
        /// <summary>
        /// 执行科室
        /// </summary>
        public string DeptId { get; set; }

        public IList<decimal> HosIdList { get; set; }

        public int OrderProp { get; set; }

        public int OrderType { get; set; }

        public string WardId { get; set; }

        public int BillType { get; set; }

        public int IsCanSelCharge { get; set; }

        public string ForChargeType { get; set; }

        public decimal ChargePriceId { get; set; }

        public string BedNum { get; set; }

        /// <summary>
        /// 开立时间起止（yyyy-MM-dd …）
        /// </summary>
        public string beginDate { get; set; }

        public string endDate { get; set; }

        /// <summary>
        /// "1" 只查未作废的诊疗医嘱
        /// </summary>
        public string isOnlyQueryCure { get; set; }

        /// <summary>
        /// "1" 不按执行科室
        /// </summary>
        public string isExcludeDeptId { get; set; }
    }
}
