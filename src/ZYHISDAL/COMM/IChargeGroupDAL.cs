using System.Collections.Generic;
using ZYHISModel;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 计价项目组（表 CHARGE_PRICE_CHILD）
    /// </summary>
    public interface IChargeGroupDAL
    {
        /// <summary>
        /// 组合收费项目的子项目，带子项目单价
        /// </summary>
        IList<ChargeGroup> SelectChargeGroupListByChargePriceId(decimal chargePriceId);
    }
}
