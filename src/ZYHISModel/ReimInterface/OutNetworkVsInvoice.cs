/*
 * Pairs one outpatient insurance settlement id with one invoice id, one row per link.
 */
namespace ZYHISModel.ReimInterface
{
    /// <summary>
    /// 门诊医保结算与发票的对应（表 OUT_NETWORK_VS_INVOICE）
    /// </summary>
    public class OutNetworkVsInvoice
    {
        public decimal OutNetworkSettleId { get; set; }

        public decimal InvoiceId { get; set; }
    }
}
