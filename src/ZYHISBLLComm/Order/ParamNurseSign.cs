/*
 * Parameters for a nurse signing formal inpatient orders: operator, orders, patients, whether
 * prepaid funds are checked, and which order statuses may be signed.
 */
using System.Collections.Generic;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 护士签名正式医嘱的参数
    /// </summary>
    public class ParamNurseSign
    {
        /// <summary>
        /// Both ID lists start empty rather than null.
        /// </summary>
        public ParamNurseSign()
        {
            HosIdList = new List<decimal>();
            OrderIdList = new List<decimal>();
        }

        public string OperatorId { get; set; }

        public IList<decimal> OrderIdList { get; set; }

        public IList<decimal> HosIdList { get; set; }

        /// <summary>
        /// 是否检查预交金够付
        /// </summary>
        public bool isLimitCharge { get; set; }

        /// <summary>
        /// 可签名的医嘱状态（逗号相隔），为空时只签新开（1）的医嘱
        /// </summary>
        public string OrderStatusForSurgical { get; set; }
    }
}
