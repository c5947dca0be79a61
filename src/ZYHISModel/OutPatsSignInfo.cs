namespace ZYHISModel
{
    /// <summary>
    /// 门诊患者信用支付签约（表 OUT_PATS_SIGN_INFO）
    /// </summary>
    public class OutPatsSignInfo
    {
        public decimal OutPatId { get; set; }

        /// <summary>
        /// 信用额度：账户余额可透支到此额度
        /// </summary>
        public decimal CreditLineReal { get; set; }
    }
}
