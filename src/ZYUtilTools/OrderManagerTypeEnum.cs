namespace ZYUtilTools
{
    /// <summary>
    /// 自负比例的项目类别（2 诊疗项目）
    /// </summary>
    public enum OrderManagerTypeEnum
    {
        /// <summary>
        /// Shares value 2 with PatProp.门诊; the integer is what gets bound.
        /// </summary>
        门诊医嘱新开 = 2
    }
}
