namespace ZYUtilTools
{
    /// <summary>
    /// 编辑状态
    /// </summary>
    public enum EditState
    {
        /// <summary>
        /// 新增
        /// </summary>
        Add = 1
    }
}
