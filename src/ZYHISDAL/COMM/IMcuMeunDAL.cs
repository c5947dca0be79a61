using System.Collections.Generic;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// MCU 菜单写入
    /// </summary>
    public interface IMcuMeunDAL
    {
        /// <summary>
        /// 执行菜单写入规则 sql，其中参数 @键 取 item 中同名键的值
        /// </summary>
        int ExecMcuSqls(string sql, Dictionary<string, string> item);
    }
}
