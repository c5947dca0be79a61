using ZYHISModel.COMM;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 系统用户扩展信息
    /// </summary>
    public interface ISystemUserExtendedDAL
    {
        /// <summary>
        /// 用户的扩展信息，没有时为 null
        /// </summary>
        SystemUserExtended SelectSystemUserExtended(string userSysId);
    }
}
