namespace ZYUtilTools
{
    /// <summary>
    /// 卡类型（OUT_CARD_TYPE.CARD_TYPE_ID）
    /// </summary>
    public enum CardType
    {
        /// <summary>
        /// 就诊卡
        /// </summary>
        CardNo = 1
    }
}
