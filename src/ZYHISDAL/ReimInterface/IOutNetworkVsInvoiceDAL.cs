/*
 * Declares one write operation for rows linking an outpatient insurance settlement to an invoice:
 * insert a single model.
 */
using ZYHISModel.ReimInterface;

namespace ZYHISDAL.ReimInterface
{
    /// <summary>
    /// 门诊医保结算与发票的对应（表 OUT_NETWORK_VS_INVOICE）
    /// </summary>
    public interface IOutNetworkVsInvoiceDAL
    {
        bool InsertModel(OutNetworkVsInvoice model);
    }
}
