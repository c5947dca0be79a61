namespace ZYUtilTools
{
    /// <summary>
    /// 挂号来源（REGISTER.REGISTER_SOURCE）：1 自助机，6 扫码
    /// </summary>
    public enum RegisterSource
    {
        /// <summary>
        /// 银行（第三方）挂号系统
        /// </summary>
        BankRegisterSys = 2
    }
}
