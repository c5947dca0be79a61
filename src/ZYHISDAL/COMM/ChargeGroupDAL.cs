/*
 * Lists the child items that make up a composite charge item, each with its amount and its own
 * unit price.
 */
using System.Collections.Generic;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.COMM
{
    public class ChargeGroupDAL : AbstractDAL, IChargeGroupDAL
    {
        public ChargeGroupDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public IList<ChargeGroup> SelectChargeGroupListByChargePriceId(decimal chargePriceId)
        {
            // CHILD_AMOUNT is aliased as MEASURE_NUM and the child's price as CHILD_PRICE, so they
            // map onto ChargeGroup. Rows keep the AUTO_ID order in which the children were stored.
            return ToList<ChargeGroup>(Query("SELECT C.CHARGE_PRICE_ID, C.CHILD_PRICE_ID, C.CHILD_AMOUNT AS MEASURE_NUM, P.PRICE AS CHILD_PRICE FROM CHARGE_PRICE_CHILD C"
                + " JOIN CHARGE_PRICE P ON P.CHARGE_ID = C.CHILD_PRICE_ID WHERE C.CHARGE_PRICE_ID = @p0 ORDER BY C.AUTO_ID", chargePriceId));
        }
    }
}
