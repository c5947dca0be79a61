namespace ZYUtilTools
{
    /// <summary>
    /// 医嘱类型：1 长期医嘱，2 临时医嘱
    /// </summary>
    public enum OrderTypeEnum
    {
        /// <summary>
        /// Bound as 1 and 2, matching the stored order type codes.
        /// </summary>
        LONG = 1,
        SHORT = 2
    }
}
