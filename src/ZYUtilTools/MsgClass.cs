namespace ZYUtilTools
{
    /// <summary>
    /// 提示信息类别（MESSAGE_RECORD.MESSAGE_CLASS_ID，1 为医嘱）
    /// </summary>
    public enum MsgClass
    {
        /// <summary>
        /// 新入院患者
        /// </summary>
        InPats = 2
    }
}
