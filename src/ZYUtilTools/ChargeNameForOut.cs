namespace ZYUtilTools
{
    /// <summary>
    /// 门诊账户金额的取法
    /// </summary>
    public enum ChargeNameForOut
    {
        /// <summary>
        /// 账户全部余额
        /// </summary>
        AllCharge
    }
}
