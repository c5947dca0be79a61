/*
 * Stores one critical-value record and reports whether the Insert call returned a positive value.
 */
using ZYHISModel.Message;
using ZYUtilTools;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// Inserts are written to table CRITICAL_VALUE_RECORD.
    /// </summary>
    public class CriticalValueRecordDAL : AbstractDAL, ICriticalValueRecordDAL
    {
        public CriticalValueRecordDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public bool InsertCriticalValueRecord(CriticalValueRecord criticalValueRecord)
        {
            return Insert("CRITICAL_VALUE_RECORD", criticalValueRecord) > 0;
        }
    }
}
