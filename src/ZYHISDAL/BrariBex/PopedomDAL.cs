/*
 * Serves the data behind menu permissions. One query lists the stored SQL text for each menu type,
 * ordered by menu type. The other resolves which valid permission items a system user holds in one
 * subsystem, by way of the user's role.
 */
using System.Data;
using ZYUtilTools;

namespace ZYHISDAL.BrariBex
{
    /// <summary>
    /// 菜单权限（POPEDOM），经角色（ROLE_POPEDOM）授予系统用户
    /// </summary>
    public class PopedomDAL : AbstractDAL, IPopedomDAL
    {
        public PopedomDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet SelectMcuSqls()
        {
            return Query("SELECT MENU_TYPE AS MenuType, EXEC_SQL AS ExecSql FROM MCU_MEUN_SQLS ORDER BY MENU_TYPE");
        }

        public DataSet SelectAuthorityPopedomByUserSysIdAndSysId(string userSysId, decimal systemId)
        {
            // Goes from the system user to its role, then to the role's permission items. It keeps
            // only items of the given SYSTEM_ID with FLAG_INVALID = 0. Ordering by PARENT_ID then
            // ORDER_NO keeps siblings together in their set order.
            return Query("SELECT P.* FROM USERS_SYS S JOIN ROLE_POPEDOM R ON R.ROLE_ID = S.ROLE_ID"
                + " JOIN POPEDOM P ON P.POPEDOM_ITEM_ID = R.POPEDOM_ITEM_ID"
                + " WHERE S.USER_SYS_ID = @p0 AND P.SYSTEM_ID = @p1 AND P.FLAG_INVALID = 0 ORDER BY P.PARENT_ID, P.ORDER_NO", userSysId, systemId);
        }
    }
}
