namespace ZYHISModel.IN
{
    /// <summary>
    /// 病人状态（PAT_IN_HOSPITAL.PAT_STATUS）
    /// </summary>
    public enum PatStatus
    {
        /// <summary>
        /// 入院登记
        /// </summary>
        InHospitalApply = 1001
    }
}
