/*
 * Fetches one ROLE row by id and maps all its columns onto Role.
 */
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 角色（ROLE）
    /// </summary>
    public class RoleDAL : AbstractDAL, IRoleDAL
    {
        public RoleDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public Role SelectRoleById(int roleId)
        {
            return First<Role>(Query("SELECT * FROM ROLE WHERE ROLE_ID = @p0", roleId));
        }
    }
}
