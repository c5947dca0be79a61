/*
 * Lists usage classes ordered by ID, either all of them or only a given set of IDs.
 */
using System.Data;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 用法分类（表 USAGE_CLASS）
    /// </summary>
    public class UsageClassDAL : AbstractDAL, IUsageClassDAL
    {
        public UsageClassDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet SelectUsageClass(string usageClassIds)
        {
            // A null or empty usageClassIds leaves out the WHERE clause, so every class is
            // returned; otherwise IdList turns the comma-separated IDs into the IN list.
            return Query("SELECT * FROM USAGE_CLASS" + (string.IsNullOrEmpty(usageClassIds) ? "" : " WHERE USAGE_CLASS_ID IN (" + IdList(usageClassIds) + ")")
                + " ORDER BY USAGE_CLASS_ID");
        }
    }
}
