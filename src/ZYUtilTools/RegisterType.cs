namespace ZYUtilTools
{
    /// <summary>
    /// 挂号状态（REGISTER.REGISTER_STATUS）
    /// </summary>
    public enum RegisterType
    {
        /// <summary>
        /// 正常挂号
        /// </summary>
        NormalRegister = 0
    }
}
