namespace ZYHISModel.ReimInterface
{
    /// <summary>
    /// 住院医保（联网）结算主表（表 IN_NETWORK_SETTLE_MAIN）
    /// </summary>
    public class InNetworkSettleMain
    {
        public decimal InNetworkSettleId { get; set; }

        public int NetworkingPatClassId { get; set; }
    }
}
