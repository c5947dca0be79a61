using System.Data;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 手术字典（表 SURGERIES、SURGERY_CLASS）
    /// </summary>
    public interface ISurgeriesDAL
    {
        /// <summary>
        /// 按输入码（拼音码、五笔码、编码或名称）查手术：作废标志、HIS 可用标志，带手术分类名称，最多 topNum 条
        /// </summary>
        DataSet GetSurgeriesByInputCode(string inputCode, string topNum, string isInvalid, string isHisUse);
    }
}
