namespace ZYHISModel.ReimInterface
{
    /// <summary>
    /// 门诊医保（联网）结算主表（表 OUT_NETWORK_SETTLE_MAIN）
    /// </summary>
    public class OutNetworkSettleMain
    {
        public decimal OutNetworkSettleMainId { get; set; }

        /// <summary>
        /// 结算ID（与发票对应）
        /// </summary>
        public decimal OutNetworkSettleId { get; set; }

        public int NetworkingPatClassId { get; set; }

        public string NetworkPatName { get; set; }
    }
}
