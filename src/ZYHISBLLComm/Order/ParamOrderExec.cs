/*
 * Parameters for a nurse executing orders: department, operator, and the patient and order IDs,
 * both lists starting empty from the constructor.
 */
using System.Collections.Generic;
using ZYHISModel;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 护士执行医嘱参数
    /// </summary>
    public class ParamOrderExec
    {
        public ParamOrderExec()
        {
            HosIdList = new List<decimal>();
            OrderIdList = new List<decimal>();
        }

        public string DeptId { get; set; }

        public string OperatorId { get; set; }

        public IList<decimal> HosIdList { get; set; }

        public IList<decimal> OrderIdList { get; set; }
    }
}
