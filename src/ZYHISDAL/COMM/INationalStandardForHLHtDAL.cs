using System.Data;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 互联互通：国家标准字典对照与交互日志
    /// </summary>
    public interface INationalStandardForHLHtDAL
    {
        /// <summary>
        /// 全部国家标准对照行（DICT_TYPE、CONVERT_ID、STANDARD_ID、STANDARD_NAME、STANDARD_CODE、STANDARD_CODE_ID、PARAMETER1、PARAMETER2）
        /// </summary>
        DataSet GetNationalStandardData();

        /// <summary>
        /// 记一条交互日志
        /// </summary>
        bool InsertHlHtLog(string logName, string logText, int logType, string logSource);
    }
}
