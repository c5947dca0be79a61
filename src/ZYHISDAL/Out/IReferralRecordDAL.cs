/*
 * Declares one operation: saving a ReferralRecord as a new row.
 */
using ZYHISModel.OUT;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊转科记录（表 REFERRAL_RECORD）
    /// </summary>
    public interface IReferralRecordDAL
    {
        bool InsertReferralRecord(ReferralRecord referralRecord);
    }
}
