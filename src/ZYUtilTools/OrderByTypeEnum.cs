namespace ZYUtilTools
{
    /// <summary>
    /// 自负比例的患者类别（1 门诊）
    /// </summary>
    public enum OrderByTypeEnum
    {
        /// <summary>
        /// Compared as the integer 1, so keep the value when renaming.
        /// </summary>
        收费医嘱 = 1
    }
}
