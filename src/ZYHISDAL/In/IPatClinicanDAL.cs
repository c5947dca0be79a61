using ZYHISModel;

namespace ZYHISDAL.In
{
    /// <summary>
    /// 三级检诊（表 PAT_CLINICAN）
    /// </summary>
    public interface IPatClinicanDAL
    {
        /// <summary>
        /// 患者本次住院的三级检诊，没有时为 null
        /// </summary>
        PatClinican SelectPatClinican(decimal patInHosId, decimal inPatId);

        /// <summary>
        /// 写入或更新患者的其他诊断
        /// </summary>
        bool SavePatClinican(PatClinican patClinican);
    }
}
