/*
 * Stores one control-code record for an inbound storage detail and reports success when Insert
 * returns a value above zero.
 */
using ZYHISModel.DRUG;
using ZYUtilTools;

namespace ZYHISDAL.Drug
{
    public class DrugControlCodeDAL : AbstractDAL, IDrugControlCodeDAL
    {
        public DrugControlCodeDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public bool InsertInStorageDetailControlCode(InStorageControlCodeInfo info)
        {
            return Insert("IN_STORAGE_DETAIL_CONTROL_CODE", info) > 0;
        }
    }
}
