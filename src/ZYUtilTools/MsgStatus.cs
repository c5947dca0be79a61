namespace ZYUtilTools
{
    /// <summary>
    /// 提示信息状态（MESSAGE_RECORD.MESSAGE_STATUS）
    /// </summary>
    public enum MsgStatus
    {
        /// <summary>
        /// 未读
        /// </summary>
        New = 1
    }
}
