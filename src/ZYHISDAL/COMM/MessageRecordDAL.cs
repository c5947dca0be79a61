using System.Collections.Generic;
using System.Data;
using System.Linq;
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

        public DataSet SelectMessageRecord(int messageClassId, string statusList, string deptIds, string sourceDeptIds, string contentIdVarchar, string deptId, string userSysId)
        {
            List<object> args = new List<object> { messageClassId, contentIdVarchar };
            string sql = "SELECT * FROM MESSAGE_RECORD WHERE MESSAGE_CLASS_ID = @p0 AND MESSAGE_CONTENT_ID_VARCHAR = @p1"
                + In("MESSAGE_STATUS", statusList, args) + In("DEPT_ID", deptIds, args) + In("SOURCE_DEPT", sourceDeptIds, args);
            if (!string.IsNullOrEmpty(deptId) && deptId != "0")
            {
                args.Add(deptId);
                sql += " AND DEPT_ID = @p" + (args.Count - 1);
            }
            if (!string.IsNullOrEmpty(userSysId) && userSysId != "0")
            {
                args.Add(userSysId);
                sql += " AND USER_SYS_ID = @p" + (args.Count - 1);
            }
            return Query(sql + " ORDER BY MESSAGE_ID", args.ToArray());
        }

        public int UpdateMessageRecordStatus(int messageClassId, string deptId, string contentIdVarchar, string statusList, string newStatus)
        {
            List<object> args = new List<object> { messageClassId, deptId, contentIdVarchar, newStatus };
            return Execute("UPDATE MESSAGE_RECORD SET MESSAGE_STATUS = @p3 WHERE MESSAGE_CLASS_ID = @p0 AND DEPT_ID = @p1"
                + " AND MESSAGE_CONTENT_ID_VARCHAR = @p2" + In("MESSAGE_STATUS", statusList, args), args.ToArray());
        }

        /// <summary>
        /// " AND 列 IN (@pN, …)"，列表为空时为 ""；值去掉单引号后加到 args
        /// </summary>
        private static string In(string column, string list, List<object> args)
        {
            List<string> values = (list ?? "").Split(',').Select(v => v.Trim().Trim('\'')).Where(v => v != "").ToList();
            if (values.Count == 0)
            {
                return "";
            }
            int start = args.Count;
            args.AddRange(values);
            return " AND " + column + " IN (" + string.Join(",", values.Select((v, i) => "@p" + (start + i))) + ")";
        }
    }
}
