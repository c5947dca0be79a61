namespace ZYHISModel.IN
{
    /// <summary>
    /// 患者在床状态（PAT_IN_HOSPITAL.PAT_IN_BED_STATUS）
    /// </summary>
    public enum BedStatus
    {
        /// <summary>
        /// 未上床
        /// </summary>
        NotInBed = 0
    }
}
