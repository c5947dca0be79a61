using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 按类别取的通用字典（计量单位取表 MEASURE_UNIT）
    /// </summary>
    public interface IDictDAL
    {
        HisDictType DictType { get; set; }

        /// <summary>
        /// 按ID取字典项，没有时为 null
        /// </summary>
        IDict SelectSingleDictById(int id);
    }
}
