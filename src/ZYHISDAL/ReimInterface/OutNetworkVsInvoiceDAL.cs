/*
 * Writes one settlement-to-invoice link into OUT_NETWORK_VS_INVOICE through the inherited Insert
 * helper, using the ITransfer passed to the base class.
 */
using ZYHISModel.ReimInterface;
using ZYUtilTools;

namespace ZYHISDAL.ReimInterface
{
    public class OutNetworkVsInvoiceDAL : AbstractDAL, IOutNetworkVsInvoiceDAL
    {
        public OutNetworkVsInvoiceDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public bool InsertModel(OutNetworkVsInvoice model)
        {
            // True only when Insert returns a value above zero; anything else becomes false.
            return Insert("OUT_NETWORK_VS_INVOICE", model) > 0;
        }
    }
}
