using ZYHISModel;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 诊断字典
    /// </summary>
    public interface IDiagNosisDAL
    {
        /// <summary>
        /// 按诊断ID取诊断，没有时为 null
        /// </summary>
        DiagNoSis SelectDiagNoSisById(decimal diagnosisId);
    }
}
