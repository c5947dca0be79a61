using System;
using System.Data;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 挂号（表 REGISTER）
    /// </summary>
    public interface IRegisterDAL
    {
        /// <summary>
        /// 排班（唯一ID）下的号源（时间点）：POOL_STATUS、SERIAL_NUMBER、TIME_DIAN、CYCLE_ID
        /// </summary>
        DataSet GetTimeDianByTimeIdANDWatchId(string timeDianId, string watchScheduleUniqueId);

        /// <summary>
        /// 患者某日挂该医生的有效号数
        /// </summary>
        int SelectRegisterCount(decimal outPatId, string docId, DateTime registerDate);
    }
}
