/*
 * Maintains the outpatient call queue. SelectMaxQueueNo gives the day's highest queue number for a
 * department and doctor, and InsertQueue adds a row and returns its rowid. UpdateQueueCalled marks
 * a register's row as called and counts each call. Voided rows (FLAG_INVALID 1) drop out of the
 * REGISTER_ID lookup and the call update, but they still count toward the day's highest number.
 */
using System;
using System.Data;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊排队叫号队列（表 OUT_CALL_QUEUE）
    /// </summary>
    public class OutCallQueueDAL : AbstractDAL, IOutCallQueueDAL
    {
        public OutCallQueueDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet SelectQueueByRegisterId(decimal registerId)
        {
            return Query("SELECT * FROM OUT_CALL_QUEUE WHERE REGISTER_ID = @p0 AND FLAG_INVALID = 0", registerId);
        }

        public int SelectMaxQueueNo(string deptId, string docId, DateTime day)
        {
            // date(CREATE_TIME) yields yyyy-MM-dd text, so the day is formatted the same way for
            // the comparison. With no matching row the result is 0.
            return Convert.ToInt32(Scalar("SELECT IFNULL(MAX(QUEUE_NO), 0) FROM OUT_CALL_QUEUE WHERE DEPT_ID = @p0 AND DOC_ID = @p1 AND date(CREATE_TIME) = @p2",
                deptId, docId, day.ToString("yyyy-MM-dd")));
        }

        public decimal InsertQueue(decimal registerId, decimal outPatId, string deptId, string docId, string roomId, int queueNo, DateTime createTime)
        {
            Execute("INSERT INTO OUT_CALL_QUEUE (REGISTER_ID, OUT_PAT_ID, DEPT_ID, DOC_ID, ROOM_ID, QUEUE_NO, CREATE_TIME) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                registerId, outPatId, deptId, docId, roomId, queueNo, createTime);
            // last_insert_rowid reports the latest insert on the connection that runs it. Both
            // statements must therefore share a connection, with no other insert between them.
            return Convert.ToDecimal(Scalar("SELECT last_insert_rowid()"));
        }

        public bool UpdateQueueInvalid(decimal queueId)
        {
            // The FLAG_INVALID guard makes a repeat call on the same queue row return false.
            return Execute("UPDATE OUT_CALL_QUEUE SET FLAG_INVALID = 1 WHERE QUEUE_ID = @p0 AND FLAG_INVALID = 0", queueId) > 0;
        }

        public bool UpdateQueueCalled(decimal registerId, decimal outPatId, string roomId, string callDocId, DateTime callTime)
        {
            return Execute("UPDATE OUT_CALL_QUEUE SET QUEUE_STATUS = 1, ROOM_ID = @p2, CALL_DOC_ID = @p3, CALL_TIME = @p4, CALL_TIMES = CALL_TIMES + 1"
                + " WHERE REGISTER_ID = @p0 AND OUT_PAT_ID = @p1 AND FLAG_INVALID = 0", registerId, outPatId, roomId, callDocId, callTime) > 0;
        }
    }
}
