/*
 * Writes an outpatient settlement model into OUT_NETWORK_SETTLE_MAIN through the inherited Insert
 * helper, using the ITransfer handed to the base class.
 */
using ZYHISModel.ReimInterface;
using ZYUtilTools;

namespace ZYHISDAL.ReimInterface
{
    public class OutNetworkSettleMainDAL : AbstractDAL, IOutNetworkSettleMainDAL
    {
        public OutNetworkSettleMainDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public bool InsertModel(OutNetworkSettleMain model)
        {
            // True only when Insert returns a value above zero; anything else is reported as
            // false.
            return Insert("OUT_NETWORK_SETTLE_MAIN", model) > 0;
        }
    }
}
