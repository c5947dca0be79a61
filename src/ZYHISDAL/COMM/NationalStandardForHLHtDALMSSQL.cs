/*
 * Reads the national-standard code mapping table and writes exchange log rows. It can be created
 * without a transfer, in which case it builds one itself. The dictionary rows are ordered by
 * dictionary type, then CONVERT_ID.
 */
using System.Data;
using ZYUtilTools;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 互联互通：国家标准字典对照（NATIONAL_STANDARD）与交互日志（HL_HT_LOG）；未给 transfer 时语句立即生效
    /// </summary>
    public class NationalStandardForHLHtDALMSSQL : AbstractDAL, INationalStandardForHLHtDAL
    {
        public NationalStandardForHLHtDALMSSQL()
            : this(null)
        {
        }

        /// <summary>
        /// A null transfer is replaced by new Transfer(false), so the parameterless constructor
        /// always has one to use.
        /// </summary>
        public NationalStandardForHLHtDALMSSQL(ITransfer transfer)
            : base(transfer ?? new Transfer(false))
        {
        }

        public DataSet GetNationalStandardData()
        {
            return Query("SELECT DICT_TYPE, CONVERT_ID, STANDARD_ID, STANDARD_NAME, STANDARD_CODE, STANDARD_CODE_ID, PARAMETER1, PARAMETER2"
                + " FROM NATIONAL_STANDARD ORDER BY DICT_TYPE, CONVERT_ID");
        }

        public bool InsertHlHtLog(string logName, string logText, int logType, string logSource)
        {
            // LOG_TIME is taken from the database's local clock at insert time, not from the
            // caller.
            return Execute("INSERT INTO HL_HT_LOG (LOG_NAME, LOG_TEXT, LOG_TYPE, LOG_SOURCE, LOG_TIME)"
                + " VALUES (@p0, @p1, @p2, @p3, datetime('now','localtime'))", logName, logText, logType, logSource) > 0;
        }
    }
}
