namespace ZYHISModel.IN
{
    /// <summary>
    /// 住院状态（PAT_IN_HOSPITAL.PAT_IN_HOS_STATUS）
    /// </summary>
    public enum PatInHosStatusEmun
    {
        /// <summary>
        /// 住院中
        /// </summary>
        InHospital = 1
    }
}
