namespace ZYUtilTools
{
    /// <summary>
    /// 发票明细的收退类型
    /// </summary>
    public enum PayInOutType
    {
        /// <summary>
        /// 收款（正数量的明细）
        /// </summary>
        CollectinPayment = 1
    }
}
