/*
 * Input for planning order pre-execution: one inpatient stay, the IDs concerned, and the reference
 * date.
 */
using System;
using System.Collections.Generic;
using ZYHISModel;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 医嘱预执行计划参数
    /// </summary>
    public class ParamOrderPreExecPlan
    {
        public decimal PatInHosId { get; set; }

        public IList<decimal> IdList { get; set; }

        public DateTime StandardDate { get; set; }
    }
}
