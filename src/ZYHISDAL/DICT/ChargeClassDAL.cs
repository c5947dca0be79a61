/*
 * Loads one charge class row by its id and maps the first result to ChargeClassFull.
 */
using ZYHISModel.DICT;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    public class ChargeClassDAL : AbstractDAL, IChargeClassDAL
    {
        public ChargeClassDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public ChargeClassFull SelectChargeClassFull(int chargeClassId)
        {
            return First<ChargeClassFull>(Query("SELECT * FROM CHARGE_CLASS WHERE CHARGE_CLASS_ID = @p0", chargeClassId));
        }
    }
}
