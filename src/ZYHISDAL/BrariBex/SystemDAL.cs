/*
 * Reads subsystems, either all those granted to a role or a single one by ID. Both queries alias
 * SYSTEM_ID as SYS_ID so the column lands in the model's SysId.
 */
using System.Collections.Generic;
using System.Linq;
using ZYHISModel.BrariBex;
using ZYUtilTools;

namespace ZYHISDAL.BrariBex
{
    /// <summary>
    /// 子系统（SYSTEMS）：模型的 SysId 存于 SYSTEM_ID
    /// </summary>
    public class SystemDAL : AbstractDAL, ISystemDAL
    {
        public SystemDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public List<SystemModel> SelectRoleSysIdAndSystemsByRoleId(int roleId)
        {
            // Subsystems come through ROLE_SYSTEM for the role and are ordered by SYSTEM_ID.
            // ToList is followed by LINQ ToList so the result is a List<SystemModel>.
            return ToList<SystemModel>(Query("SELECT S.SYSTEM_ID AS SYS_ID, S.SYS_NAME, S.SYS_URL FROM ROLE_SYSTEM R"
                + " JOIN SYSTEMS S ON S.SYSTEM_ID = R.SYSTEM_ID WHERE R.ROLE_ID = @p0 ORDER BY S.SYSTEM_ID", roleId)).ToList();
        }

        public SystemModel SelectSystemModelById(decimal systemId)
        {
            // Takes the first mapped row for the ID, with the same SYS_ID alias as the role query.
            return First<SystemModel>(Query("SELECT SYSTEM_ID AS SYS_ID, SYS_NAME, SYS_URL FROM SYSTEMS WHERE SYSTEM_ID = @p0", systemId));
        }
    }
}
