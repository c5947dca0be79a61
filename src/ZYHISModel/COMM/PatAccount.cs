namespace ZYHISModel.COMM
{
    /// <summary>
    /// 患者账户（表 PAT_ACCOUNT）：门诊卡的预交金余额
    /// </summary>
    public class PatAccount
    {
        public decimal PatAccountId { get; set; }

        public decimal OutPatId { get; set; }

        /// <summary>
        /// 余额
        /// </summary>
        public decimal Balance { get; set; }

        /// <summary>
        /// 冻结金额
        /// </summary>
        public decimal FrozenAmount { get; set; }

        /// <summary>
        /// 可退余额（可退资金属性的余额）
        /// </summary>
        public decimal BalanceBack { get; set; }
    }
}
