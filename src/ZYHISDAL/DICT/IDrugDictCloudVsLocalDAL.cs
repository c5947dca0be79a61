using System.Data;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 云HIS与本地药品词典对照：向云端提供本地的药品、药品规格及药品词典
    /// </summary>
    public interface IDrugDictCloudVsLocalDAL
    {
        /// <summary>
        /// 某类药品词典（1 入院基本用药 … 7 省市医保）；flagInvalid 0 有效 1 作废 2 全部
        /// </summary>
        DataSet SelectDrugDictInfo(int drugDictTypeId, int flagInvalid);

        /// <summary>
        /// 按药品类型、剂型（不大于 0 时不限）、输入码、共享科室查有效的药品规格，取前 topCount 条（不大于 0 时不限）
        /// </summary>
        DataSet SelectDrugSpecInfo(decimal drugClassId, decimal drugFormId, string inputCode, int topCount, string shareDeptId);

        /// <summary>
        /// 药品规格表的一行
        /// </summary>
        DataSet SelectDrugSpecTableInfo(decimal drugSpecId);

        /// <summary>
        /// 药品表的一行
        /// </summary>
        DataSet SelectDrugTableInfo(decimal drugId);
    }
}
