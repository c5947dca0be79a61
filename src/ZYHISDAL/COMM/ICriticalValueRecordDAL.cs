/*
 * Contract for storing a critical-value record and reporting whether it was stored.
 */
using ZYHISModel.Message;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 危急值记录（表 CRITICAL_VALUE_RECORD）
    /// </summary>
    public interface ICriticalValueRecordDAL
    {
        bool InsertCriticalValueRecord(CriticalValueRecord criticalValueRecord);
    }
}
