/*
 * Contract for looking up one system user by its system ID.
 */
using ZYHISModel;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 系统用户业务
    /// </summary>
    public interface ISystemUserBL
    {
        SystemUser GetSystemUserById(string userSysId);
    }
}
