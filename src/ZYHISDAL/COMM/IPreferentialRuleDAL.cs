namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 优惠规则（PREFERENTIAL_RULE）
    /// </summary>
    public interface IPreferentialRuleDAL
    {
        /// <summary>
        /// 病人费别对计价项目的优惠比例（%）：项目自己的规则优先，其次全部项目（CHARGE_ID -1）的规则；没有时为 0
        /// </summary>
        decimal SelectPreferRatio(int preferType, int patTypeId, decimal chargeId);
    }
}
