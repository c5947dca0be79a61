using ZYHISModel.DICT;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 联网病人类别
    /// </summary>
    public interface INetWorkingPatClassDAL
    {
        /// <summary>
        /// 联网病人类别，没有时为 null
        /// </summary>
        NetWorkingPatClass SelectNetWorkingPatClass(int netWorkingPatClassId);
    }
}
