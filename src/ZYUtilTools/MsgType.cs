namespace ZYUtilTools
{
    /// <summary>
    /// 提示信息的接收方（MESSAGE_RECORD.MESSAGE_TO_TYPE）
    /// </summary>
    public enum MsgType
    {
        /// <summary>
        /// 病区
        /// </summary>
        InPatsNotice = 100
    }
}
