using System.Data;
using ZYHISModel.DICT;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 用药频次字典
    /// </summary>
    public interface IFrequenciesDAL
    {
        /// <summary>
        /// 按频次ID取频次，没有时为 null
        /// </summary>
        Frequencies SelectFrequenciesByID(decimal frequencyId);

        /// <summary>
        /// 输入码开头或名称包含 inputCode 的频次，按序号取前 topNum 条
        /// </summary>
        DataSet SelectFrequencies(string inputCode, int topNum);
    }
}
