using System;

namespace ZYHISDAL.Charge
{
    /// <summary>
    /// 住院患者固定费用（表 IN_FIX_CHARGE_PATS）
    /// </summary>
    public interface IInFixChargePatsDAL
    {
        /// <summary>
        /// 按计价项目记患者当天还没记过的固定费用（写住院费用记录、加到费用合计、记下计费日期），返回记的金额
        /// </summary>
        decimal ChargePatFixCharge(decimal patInHosId, DateTime chargeTime);
    }
}
