namespace ZYUtilTools
{
    /// <summary>
    /// 医嘱性质
    /// </summary>
    public enum OrderPropertyEnum
    {
        /// <summary>
        /// 长期医嘱
        /// </summary>
        LONG_ORDER = 1,

        /// <summary>
        /// 评估项目（材料）
        /// </summary>
        EvaluateItem = 20
    }
}
