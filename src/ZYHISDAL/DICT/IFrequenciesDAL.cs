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
    }
}
