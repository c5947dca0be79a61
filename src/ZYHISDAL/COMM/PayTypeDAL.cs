/*
 * Looks up one pay type by system usage id or by pay type id. Both lookups share a base query that
 * keeps only rows with FLAG_INVALID = 0.
 */
using ZYHISModel.DICT;
using ZYUtilTools;

namespace ZYHISDAL.COMM
{
    public class PayTypeDAL : AbstractDAL, IPayTypeDAL
    {
        /// <summary>
        /// PAY_TYPE_ID is cast to text, so ID comes back as a string.
        /// </summary>
        private const string PayTypeSql = "SELECT CAST(PAY_TYPE_ID AS TEXT) AS ID, PAY_TYPE_NAME AS NAME, SYS_USAGE_ID FROM PAY_TYPE WHERE FLAG_INVALID = 0";

        public PayTypeDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public PayType SelectPayTypeBySysUsageId(int sysUsageId)
        {
            // When several pay types share a usage id, the ORDER BY makes the lowest PAY_TYPE_ID
            // the first row.
            return First<PayType>(Query(PayTypeSql + " AND SYS_USAGE_ID = @p0 ORDER BY PAY_TYPE_ID", sysUsageId));
        }

        public PayType SelectPayTypeByPayTypeId(int payTypeId)
        {
            return First<PayType>(Query(PayTypeSql + " AND PAY_TYPE_ID = @p0", payTypeId));
        }
    }
}
