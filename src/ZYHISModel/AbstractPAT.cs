namespace ZYHISModel
{
    /// <summary>
    /// 患者的公共部分
    /// </summary>
    public abstract class AbstractPAT
    {
        /// <summary>
        /// 费别
        /// </summary>
        public int ChargeClassId { get; set; }
    }
}
