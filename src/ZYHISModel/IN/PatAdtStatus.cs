namespace ZYHISModel.IN
{
    /// <summary>
    /// 转科状态
    /// </summary>
    public enum PatAdtStatus
    {
        /// <summary>
        /// 未转科
        /// </summary>
        NOTShift = 0
    }
}
