namespace ZYHISModel
{
    /// <summary>
    /// 待收的门诊费用：收款后按其写入发票明细（OUT_CHARGE_CURE），InvoiceId 回填为所开发票
    /// </summary>
    public class OutCharge : OutChargeCure
    {
    }
}
