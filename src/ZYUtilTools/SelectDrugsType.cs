namespace ZYUtilTools
{
    /// <summary>
    /// 药品选择方式（诊疗医嘱为 0）
    /// </summary>
    public enum SelectDrugsType
    {
        /// <summary>
        /// 0 is the default of an unset field, so an unassigned value reads as this member.
        /// </summary>
        临时医嘱 = 0
    }
}
