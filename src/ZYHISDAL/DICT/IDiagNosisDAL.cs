using System.Data;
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

        /// <summary>
        /// 按输入码（拼音码、五笔码、编码或名称）查诊断：诊断性质、作废标志，诊断类型为 -1 时不限；带对应的 ICD 诊断编码与名称，最多 topNum 条
        /// </summary>
        DataSet GetDiagnosisByInputCode(string inputCode, string topNum, string diagnosisProp, string isInvalid, int diagnosisType);
    }
}
