using ZYHISModel;

namespace ZYHISDAL.Order
{
    /// <summary>
    /// 门诊处方信息（表 OUT_PRESCRIPTION_INFO）
    /// </summary>
    public interface IOutPrescriptionInfoDAL
    {
        /// <summary>
        /// 按处方号取处方信息，没有时为 null
        /// </summary>
        OutPrescriptionInfo SelectOutPrescriptionInfo(string presCode);
    }
}
