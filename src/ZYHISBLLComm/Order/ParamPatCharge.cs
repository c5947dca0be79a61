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
    }
}
