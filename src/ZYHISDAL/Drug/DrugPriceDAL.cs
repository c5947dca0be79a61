using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Drug
{
    public class DrugPriceDAL : AbstractDAL, IDrugPriceDAL
    {
        public DrugPriceDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DrugPrice GetDrugPriceById(decimal drugPriceId)
        {
            return First<DrugPrice>(Query("SELECT * FROM DRUG_PRICE WHERE DRUG_PRICE_ID = @p0", drugPriceId));
        }
    }
}
