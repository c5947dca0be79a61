using System.Data;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 药品字典
    /// </summary>
    public interface IDrugDAL
    {
        /// <summary>
        /// 西药基本信息：useType =1 一般用药（全部），=2 抗菌药品；inputCode 不为空时按输入码或名称过滤
        /// </summary>
        DataSet SelectDrugInfo(string useType, string inputCode);

        /// <summary>
        /// 药品的自定义分类ID，没有时为 ""
        /// </summary>
        string SelectCustomClassificationId(decimal drugId);
    }
}
