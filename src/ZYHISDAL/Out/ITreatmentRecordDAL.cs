/*
 * Declares one operation: storing a TreatmentRecord as a new row.
 */
using ZYHISModel.OUT;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 远程会诊/转诊接诊记录（表 TREATMENT_RECORD）
    /// </summary>
    public interface ITreatmentRecordDAL
    {
        bool InsertTreatmentRecord(TreatmentRecord treatmentRecord);
    }
}
