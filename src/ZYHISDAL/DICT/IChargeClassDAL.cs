using ZYHISModel.DICT;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 费别
    /// </summary>
    public interface IChargeClassDAL
    {
        /// <summary>
        /// 费别，没有时为 null
        /// </summary>
        ChargeClassFull SelectChargeClassFull(int chargeClassId);
    }
}
