using System.Data;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 药品用法字典
    /// </summary>
    public interface IUsagesDAL
    {
        /// <summary>
        /// 输入码开头或名称包含 inputCode 的用法，按序号取前 topNum 条
        /// </summary>
        DataSet SelectUsages(string inputCode, int topNum);
    }
}
