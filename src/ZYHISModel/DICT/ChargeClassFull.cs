namespace ZYHISModel.DICT
{
    /// <summary>
    /// 费别
    /// </summary>
    public class ChargeClassFull
    {
        /// <summary>
        /// 对应的联网病人类别，-1 不联网
        /// </summary>
        public int NetworkingPatClassId { get; set; }
    }
}
