/*
 * Returns the preference ratio that applies to a preference type, a patient type and a charge.
 */
using System;
using ZYUtilTools;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 优惠规则（PREFERENTIAL_RULE）
    /// </summary>
    public class PreferentialRuleDAL : AbstractDAL, IPreferentialRuleDAL
    {
        public PreferentialRuleDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public decimal SelectPreferRatio(int preferType, int patTypeId, decimal chargeId)
        {
            // A rule for the exact charge outranks the catch-all CHARGE_ID -1 through the DESC
            // order, for any charge id above -1. With rules for charge 88 and for -1, charge 88
            // gets 88's ratio. When no rule matches, the result is 0.
            return Convert.ToDecimal(Scalar("SELECT IFNULL((SELECT PREFER_RATIO FROM PREFERENTIAL_RULE"
                + " WHERE PREFER_TYPE = @p0 AND PAT_TYPE_ID = @p1 AND CHARGE_ID IN (@p2, -1) AND FLAG_INVALID = 0 ORDER BY CHARGE_ID DESC LIMIT 1), 0)",
                preferType, patTypeId, chargeId));
        }
    }
}
