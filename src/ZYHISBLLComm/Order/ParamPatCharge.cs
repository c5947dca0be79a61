/*
 * Parameters for checking a patient's charge limits: the inpatient stay, the orders or a plain
 * amount, the order property and the ward; InOrderIdList has no default and is null until set.
 */
using System.Collections.Generic;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 患者费用限制检查参数
    /// </summary>
    public class ParamPatCharge
    {
        public decimal PatInHosId { get; set; }

        public IList<decimal> InOrderIdList { get; set; }

        public OrderPropertyEnum OrderProperty { get; set; }

        public bool IsOnlyLimitChargeThisTime { get; set; }

        /// <summary>
        /// 本次费用金额（不按医嘱算时）
        /// </summary>
        public decimal ChargeAmount { get; set; }

        /// <summary>
        /// 患者所在病区
        /// </summary>
        public string WardId { get; set; }
    }
}
