namespace ZYHISBLLMZSK
{
    /// <summary>
    /// 收款开出的发票
    /// </summary>
    public interface IOutInvoiceBL
    {
    }
}
