/*
 * Reads the menu-writing rules without any HISDataObj, because the constructor passes null for it.
 */
using System.Data;
using ZYHISDAL.BrariBex;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 菜单权限
    /// </summary>
    public class PopedomBL : AbstractBLL
    {
        public PopedomBL(ITransfer transfer)
            : base(transfer, null)
        {
        }

        /// <summary>
        /// MCU 菜单写入规则：MenuType、ExecSql
        /// </summary>
        public DataSet GetMcuSqls()
        {
            return GetDALInstance<IPopedomDAL>().SelectMcuSqls();
        }
    }
}
