/*
 * Inserts treatment records and writes the value returned by the base Insert into
 * TreatmentRecordId, so callers see it on the object they passed.
 */
using ZYHISModel.OUT;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    public class TreatmentRecordDAL : AbstractDAL, ITreatmentRecordDAL
    {
        public TreatmentRecordDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public bool InsertTreatmentRecord(TreatmentRecord treatmentRecord)
        {
            treatmentRecord.TreatmentRecordId = Insert("TREATMENT_RECORD", treatmentRecord);
            return treatmentRecord.TreatmentRecordId > 0;
        }
    }
}
