/*
 * Writes referral records by passing the model to the base Insert for REFERRAL_RECORD and
 * reporting a positive result as success.
 */
using ZYHISModel.OUT;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    public class ReferralRecordDAL : AbstractDAL, IReferralRecordDAL
    {
        public ReferralRecordDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public bool InsertReferralRecord(ReferralRecord referralRecord)
        {
            return Insert("REFERRAL_RECORD", referralRecord) > 0;
        }
    }
}
