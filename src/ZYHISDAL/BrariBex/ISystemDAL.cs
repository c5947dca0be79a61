using System.Collections.Generic;
using ZYHISModel.BrariBex;

namespace ZYHISDAL.BrariBex
{
    /// <summary>
    /// 子系统（SYSTEMS）
    /// </summary>
    public interface ISystemDAL
    {
        /// <summary>
        /// 角色可登录的子系统（ROLE_SYSTEM）
        /// </summary>
        List<SystemModel> SelectRoleSysIdAndSystemsByRoleId(int roleId);

        /// <summary>
        /// 按子系统ID取子系统，没有时为 null
        /// </summary>
        SystemModel SelectSystemModelById(decimal systemId);
    }
}
