using System;
using System.Data;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊排队叫号队列
    /// </summary>
    public interface IOutCallQueueDAL
    {
        /// <summary>
        /// 挂号的有效排队（QUEUE_ID、QUEUE_NO …），0 或 1 行
        /// </summary>
        DataSet SelectQueueByRegisterId(decimal registerId);

        /// <summary>
        /// 医生在科室当天已排到的最大序号，没有为 0
        /// </summary>
        int SelectMaxQueueNo(string deptId, string docId, DateTime day);

        /// <summary>
        /// 写入排队，返回队列ID
        /// </summary>
        decimal InsertQueue(decimal registerId, decimal outPatId, string deptId, string docId, string roomId, int queueNo, DateTime createTime);

        /// <summary>
        /// 作废有效的排队
        /// </summary>
        bool UpdateQueueInvalid(decimal queueId);

        /// <summary>
        /// 叫号：患者该挂号的有效排队记为已叫（诊室、叫号医生、时间，叫号次数加一）
        /// </summary>
        bool UpdateQueueCalled(decimal registerId, decimal outPatId, string roomId, string callDocId, DateTime callTime);
    }
}
