using System.Data;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 用法分类（医嘱执行方式）
    /// </summary>
    public interface IUsageClassDAL
    {
        /// <summary>
        /// ID 串中的用法分类，串为空时取全部
        /// </summary>
        DataSet SelectUsageClass(string usageClassIds);
    }
}
