using ZYHISModel;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 计价项目（表 CHARGE_PRICE）
    /// </summary>
    public interface IChargePriceDAL
    {
        /// <summary>
        /// 按ID取计价项目，没有时为 null
        /// </summary>
        ChargePrice SelectChargePriceById(decimal chargeId);
    }
}
