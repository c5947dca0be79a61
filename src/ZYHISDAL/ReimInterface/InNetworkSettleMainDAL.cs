/*
 * Writes an inpatient settlement model into IN_NETWORK_SETTLE_MAIN through the inherited Insert
 * helper, using the ITransfer given to the base class.
 */
using ZYHISModel.ReimInterface;
using ZYUtilTools;

namespace ZYHISDAL.ReimInterface
{
    public class InNetworkSettleMainDAL : AbstractDAL, IInNetworkSettleMainDAL
    {
        public InNetworkSettleMainDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public bool InsertModel(InNetworkSettleMain model)
        {
            // True only when Insert returns a value above zero; zero or a negative result is
            // reported as false.
            return Insert("IN_NETWORK_SETTLE_MAIN", model) > 0;
        }
    }
}
