using System.Data;
using ZYHISModel.COMM;
using ZYUtilTools;

namespace ZYHISDAL.COMM
{
    public class MessageRecordDAL : AbstractDAL, IMessageRecordDAL
    {
        public MessageRecordDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public bool InsertMessageRecord(MessageRecord messageRecord)
        {
            messageRecord.MessageId = Insert("MESSAGE_RECORD", messageRecord);
            return messageRecord.MessageId > 0;
        }

        public DataSet SelectMessageRecord(int messageClassId, string statusList, string beginTime, string endTime, string contentIdVarchar, string deptId, string userSysId)
        {
            string sql = "SELECT * FROM MESSAGE_RECORD WHERE MESSAGE_CLASS_ID = @p0 AND MESSAGE_STATUS IN (" + IdList(statusList) + ")"
                + " AND MESSAGE_CONTENT_ID_VARCHAR = @p1";
            if (!string.IsNullOrEmpty(beginTime))
            {
                sql += " AND CREATE_TIME >= @p2";
            }
            if (!string.IsNullOrEmpty(endTime))
            {
                sql += " AND CREATE_TIME <= @p3";
            }
            if (!string.IsNullOrEmpty(deptId) && deptId != "0")
            {
                sql += " AND DEPT_ID = @p4";
            }
            if (!string.IsNullOrEmpty(userSysId) && userSysId != "0")
            {
                sql += " AND USER_SYS_ID = @p5";
            }
            return Query(sql + " ORDER BY MESSAGE_ID", messageClassId, contentIdVarchar, beginTime, endTime, deptId, userSysId);
        }
    }
}
