using ZYHISModel;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 角色（ROLE）
    /// </summary>
    public interface IRoleDAL
    {
        /// <summary>
        /// 按角色ID取角色，没有时为 null
        /// </summary>
        Role SelectRoleById(int roleId);
    }
}
