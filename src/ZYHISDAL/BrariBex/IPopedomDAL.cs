using System.Data;

namespace ZYHISDAL.BrariBex
{
    /// <summary>
    /// 菜单权限（POPEDOM）
    /// </summary>
    public interface IPopedomDAL
    {
        /// <summary>
        /// 系统用户的角色在子系统中有效的菜单权限，按父菜单、序号排
        /// </summary>
        DataSet SelectAuthorityPopedomByUserSysIdAndSysId(string userSysId, decimal systemId);

        /// <summary>
        /// MCU 菜单写入规则（MCU_MEUN_SQLS）：MenuType、ExecSql
        /// </summary>
        DataSet SelectMcuSqls();
    }
}
