namespace ZYUtilTools
{
    /// <summary>
    /// 自负比例的项目类别（2 诊疗项目）
    /// </summary>
    public enum PatProp
    {
        /// <summary>
        /// Shares value 2 with OrderManagerTypeEnum.门诊医嘱新开.
        /// </summary>
        门诊 = 2
    }
}
