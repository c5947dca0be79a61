namespace ZYHISModel.IN
{
    /// <summary>
    /// 病情（2 病危 3 病重）
    /// </summary>
    public enum Condition
    {
        /// <summary>
        /// 一般
        /// </summary>
        Nomal = 1
    }
}
