namespace ZYHISModel.IN
{
    /// <summary>
    /// 入院记录的在院状态（PAT_IN_HOSPITAL.PAT_IN_STATUS）
    /// </summary>
    public enum PatInStatus
    {
        /// <summary>
        /// 在院
        /// </summary>
        Normal = 1
    }
}
