using System.Collections.Generic;
using ZYHISModel;

namespace ZYHISBLLComm.ChargeFee
{
    /// <summary>
    /// 门诊收费
    /// </summary>
    public interface IChargeBL
    {
        /// <summary>
        /// 逗号隔开的 AUTO_ID 对应的有效临时收费
        /// </summary>
        IList<OutOrderChargeTmp> GetOutOrderChargeTmpListByAutoIdList(string autoIds);
    }
}
