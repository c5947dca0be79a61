using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.COMM
{
    public class ChargePriceDAL : AbstractDAL, IChargePriceDAL
    {
        public ChargePriceDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public ChargePrice SelectChargePriceById(decimal chargeId)
        {
            return First<ChargePrice>(Query("SELECT * FROM CHARGE_PRICE WHERE CHARGE_ID = @p0", chargeId));
        }
    }
}
