namespace ZYHISModel.IN
{
    /// <summary>
    /// 住院患者状态（IN_PATS.IN_HOS_STATUS）
    /// </summary>
    public enum InHosStatus
    {
        /// <summary>
        /// 在院
        /// </summary>
        BeInHos = 1
    }
}
