namespace ZYHISModel.IN
{
    /// <summary>
    /// 结算锁定状态
    /// </summary>
    public enum PatSettleStatusEmun
    {
        /// <summary>
        /// 未锁定
        /// </summary>
        NotLock = 0
    }
}
