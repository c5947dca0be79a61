namespace ZYUtilTools
{
    /// <summary>
    /// 发票的结算（退费）状态
    /// </summary>
    public enum BalanceType
    {
        /// <summary>
        /// 未退的正常发票
        /// </summary>
        NoSettlement = 0
    }
}
