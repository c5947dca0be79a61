using ZYHISModel.DICT;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 支付方式（表 PAY_TYPE）
    /// </summary>
    public interface IPayTypeDAL
    {
        /// <summary>
        /// 某系统用途的有效支付方式（有多个时取ID最小的），没有时为 null
        /// </summary>
        PayType SelectPayTypeBySysUsageId(int sysUsageId);

        /// <summary>
        /// 按ID取有效的支付方式，没有时为 null
        /// </summary>
        PayType SelectPayTypeByPayTypeId(int payTypeId);
    }
}
