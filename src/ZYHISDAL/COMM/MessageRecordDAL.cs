/*
 * Stores, queries, updates and deletes prompt messages in MESSAGE_RECORD. SQL is built step by
 * step with the private helpers In, Equal and KeyCondition. Each helper appends a value to a
 * shared args list and writes " AND … @pN", where N is that value's index in the list. This keeps
 * placeholder numbers and parameter order aligned however many optional filters are added. Callers
 * pass status, class and department lists as comma text, optionally quoted, and an empty value
 * means no filter.
 */
using System;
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
            // The value Insert returns is stored as MessageId, and success means that value is
            // positive.
            messageRecord.MessageId = Insert("MESSAGE_RECORD", messageRecord);
            return messageRecord.MessageId > 0;
        }

        public DataSet SelectMessageRecord(int messageClassId, string statusList, string deptIds, string sourceDeptIds, string contentIdVarchar, string deptId, string userSysId)
        {
            // The class ID and content ID fill @p0 and @p1, so anything the helpers append starts
            // at @p2.
            List<object> args = new List<object> { messageClassId, contentIdVarchar };
            // A "%" in contentIdVarchar switches the comparison to LIKE, which allows pattern
            // lookups. Each list argument adds its IN clause only when it is not empty.
            string sql = "SELECT *, MESSAGE_ID AS AUTO_ID FROM MESSAGE_RECORD WHERE MESSAGE_CLASS_ID = @p0 AND MESSAGE_CONTENT_ID_VARCHAR"
                + (contentIdVarchar.Contains("%") ? " LIKE @p1" : " = @p1")
                + In("MESSAGE_STATUS", statusList, args) + In("DEPT_ID", deptIds, args) + In("SOURCE_DEPT", sourceDeptIds, args);
            // Empty or "0" means no receiving-department filter. The same rule applies to the user
            // below.
            if (!string.IsNullOrEmpty(deptId) && deptId != "0")
            {
                args.Add(deptId);
                // After Add, the new value's index is Count - 1, which becomes its placeholder
                // number.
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
            // The four fixed values take @p0 to @p3 in this order, so the status list appended by
            // In begins at @p4.
            List<object> args = new List<object> { messageClassId, deptId, contentIdVarchar, newStatus };
            return Execute("UPDATE MESSAGE_RECORD SET MESSAGE_STATUS = @p3 WHERE MESSAGE_CLASS_ID = @p0 AND DEPT_ID = @p1"
                + " AND MESSAGE_CONTENT_ID_VARCHAR = @p2" + In("MESSAGE_STATUS", statusList, args), args.ToArray());
        }

        public DataSet SelectMessageRecordsByConditions(string messageClassIds, string statusList, int messageToType, int messageAim, string userSysId,
            string userId, string deptId, string isExpired, string systemId, DateTime now, string beginTime, string endTime, string sourceDept,
            string messageKeyword, int offset, int limit)
        {
            List<object> args = new List<object>();
            // "1 = 1" lets every following fragment start with AND, including when no list filter
            // applies.
            string where = " WHERE 1 = 1" + In("M.MESSAGE_CLASS_ID", messageClassIds, args) + In("M.MESSAGE_STATUS", statusList, args);
            // This fragment covers personal messages (type 0), optionally narrowed to a system
            // user and a user.
            string personal = "(M.MESSAGE_TO_TYPE = 0" + Equal("M.USER_SYS_ID", userSysId, args) + Equal("M.USER_ID", userId, args) + ")";
            // This fragment covers department messages: the given type when it is above 0,
            // otherwise any non-zero type. Both fragments are built either way, so their values
            // enter args even when one goes unused. Each placeholder still points at its own
            // index.
            string dept = "(M.MESSAGE_TO_TYPE " + (messageToType > 0 ? "= " + messageToType : "<> 0") + Equal("M.DEPT_ID", deptId, args) + ")";
            where += " AND " + (messageToType == 0 ? personal : messageToType > 0 ? dept : "(" + personal + " OR " + dept + ")");
            // -1 turns the filter off. Any other value matches messages aimed at that value or at
            // -1.
            if (messageAim != -1)
            {
                args.Add(messageAim);
                where += " AND M.MESSAGE_AIM IN (-1, @p" + (args.Count - 1) + ")";
            }
            // Any value other than "0" or "1" skips the expiry filter. "0" keeps unflagged
            // messages whose expiry time is absent or later than now. "1" keeps flagged messages
            // or those whose expiry time has passed.
            if (isExpired == "0" || isExpired == "1")
            {
                args.Add(now);
                string p = "@p" + (args.Count - 1);
                where += isExpired == "0" ? " AND M.IS_EXPIRED = 0 AND (M.EXPIRED_TIME IS NULL OR M.EXPIRED_TIME > " + p + ")"
                    : " AND (M.IS_EXPIRED = 1 OR M.EXPIRED_TIME <= " + p + ")";
            }
            // The system filter goes through MESSAGE_CLASS, keeping classes that belong to
            // systemId.
            if (!string.IsNullOrEmpty(systemId))
            {
                args.Add(systemId);
                where += " AND M.MESSAGE_CLASS_ID IN (SELECT MESSAGE_CLASS_ID FROM MESSAGE_CLASS WHERE SYSTEM_ID = @p" + (args.Count - 1) + ")";
            }
            // Convert.ToDateTime throws on text it cannot parse, and endTime below works the same
            // way.
            if (!string.IsNullOrEmpty(beginTime))
            {
                args.Add(Convert.ToDateTime(beginTime));
                where += " AND M.CREATE_TIME >= @p" + (args.Count - 1);
            }
            if (!string.IsNullOrEmpty(endTime))
            {
                args.Add(Convert.ToDateTime(endTime));
                where += " AND M.CREATE_TIME <= @p" + (args.Count - 1);
            }
            where += Equal("M.SOURCE_DEPT", sourceDept, args) + Equal("M.MESSAGE_KEYWORD", messageKeyword, args);
            // Urgent messages come first, then newest creation time, with MESSAGE_ID breaking
            // ties.
            string sql = "SELECT M.*, C.MESSAGE_CLASS_NAME FROM MESSAGE_RECORD M LEFT JOIN MESSAGE_CLASS C ON C.MESSAGE_CLASS_ID = M.MESSAGE_CLASS_ID"
                + where + " ORDER BY M.IS_URGENCY DESC, M.CREATE_TIME DESC, M.MESSAGE_ID DESC";
            // Without a positive limit, all matches come back in a single table and no count table
            // is added.
            if (limit <= 0)
            {
                return Query(sql, args.ToArray());
            }
            // The count reuses the same WHERE clause and args before limit and offset are added,
            // so its placeholders line up. It needs no MESSAGE_CLASS join because the WHERE refers
            // only to M.
            DataTable count = Query("SELECT COUNT(*) AS RECORD_COUNT FROM MESSAGE_RECORD M" + where, args.ToArray()).Tables[0];
            // Limit and offset go last, so with 5 filter values the query ends with LIMIT @p5
            // OFFSET @p6.
            args.Add(limit);
            args.Add(offset);
            DataSet ds = Query(sql + " LIMIT @p" + (args.Count - 2) + " OFFSET @p" + (args.Count - 1), args.ToArray());
            count.TableName = "RECORD_COUNT";
            // A DataTable can belong to only one DataSet, so it is detached from the count query's
            // set before being added as the second table.
            count.DataSet.Tables.Remove(count);
            ds.Tables.Add(count);
            return ds;
        }

        public DataSet SelectMessageRecordsByClassId(int messageClassId, string statusList, int messageQueryType, string messageKeyword,
            decimal messageKeyid, string deptId, string sourceDept)
        {
            // The class ID is @p0. The status list, key conditions, department and source
            // department then append in that order.
            List<object> args = new List<object> { messageClassId };
            string sql = "SELECT * FROM MESSAGE_RECORD WHERE MESSAGE_CLASS_ID = @p0" + In("MESSAGE_STATUS", statusList, args)
                + KeyCondition(messageQueryType, messageKeyword, messageKeyid, args) + Equal("DEPT_ID", deptId, args) + Equal("SOURCE_DEPT", sourceDept, args);
            return Query(sql + " ORDER BY CREATE_TIME DESC, MESSAGE_ID DESC", args.ToArray());
        }

        public int UpdateMessageRecordByKeyConditions(int messageClassId, string messageResult, string oldStatusList, string newStatus,
            int messageQueryType, string messageKeyword, decimal messageKeyid, string reader, DateTime readTime)
        {
            // The SET values and the class ID fill @p0 to @p4, so the old-status list and key
            // conditions start at @p5.
            List<object> args = new List<object> { newStatus, messageResult, reader, readTime, messageClassId };
            return Execute("UPDATE MESSAGE_RECORD SET MESSAGE_STATUS = @p0, MESSAGE_RESULT = @p1, READER = @p2, READ_TIME = @p3 WHERE MESSAGE_CLASS_ID = @p4"
                + In("MESSAGE_STATUS", oldStatusList, args) + KeyCondition(messageQueryType, messageKeyword, messageKeyid, args), args.ToArray());
        }

        public int UpdateMessageRecordStatusByIds(string idList, string oldStatus, string newStatus, string reader, DateTime readTime, bool expire)
        {
            // These three values are @p0 to @p2, which the SET clause uses, so the ID list starts
            // at @p3.
            List<object> args = new List<object> { newStatus, reader, readTime };
            string ids = In("MESSAGE_ID", idList, args);
            // An empty ID list returns 0 without running anything. Otherwise the WHERE clause
            // would be only "1 = 1" and would change every row.
            if (ids == "")
            {
                return 0;
            }
            // With expire set, the row is also flagged expired, EXPIRE_WAY is set to 0, and
            // INVALID_TIME reuses @p2, the read time. oldStatus is added only when it is not
            // empty.
            return Execute("UPDATE MESSAGE_RECORD SET MESSAGE_STATUS = @p0, READER = @p1, READ_TIME = @p2"
                + (expire ? ", IS_EXPIRED = 1, EXPIRE_WAY = 0, INVALID_TIME = @p2" : "") + " WHERE 1 = 1" + ids + Equal("MESSAGE_STATUS", oldStatus, args), args.ToArray());
        }

        /// <summary>
        /// 关键条件：查询方式 1 按关键字，2 按关键ID，3 两者，其余不限
        /// </summary>
        private static string KeyCondition(int messageQueryType, string messageKeyword, decimal messageKeyid, List<object> args)
        {
            // Query type 1 adds the keyword, 2 adds the key ID, 3 adds both, and any other value
            // adds nothing. A null keyword is compared as "".
            string sql = "";
            if (messageQueryType == 1 || messageQueryType == 3)
            {
                args.Add(messageKeyword ?? "");
                sql += " AND MESSAGE_KEYWORD = @p" + (args.Count - 1);
            }
            if (messageQueryType == 2 || messageQueryType == 3)
            {
                args.Add(messageKeyid);
                sql += " AND MESSAGE_KEYID = @p" + (args.Count - 1);
            }
            return sql;
        }

        /// <summary>
        /// " AND 列 = @pN"，值为空时为 ""
        /// </summary>
        private static string Equal(string column, string value, List<object> args)
        {
            // An empty value adds no condition and no argument, so the numbering of later
            // placeholders is unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            args.Add(value);
            return " AND " + column + " = @p" + (args.Count - 1);
        }

        /// <summary>
        /// " AND 列 IN (@pN, …)"，列表为空时为 ""；值去掉单引号后加到 args
        /// </summary>
        private static string In(string column, string list, List<object> args)
        {
            // The list is split on commas and each entry is trimmed of spaces and then single
            // quotes, with blanks dropped. For example, "'1', '2'" gives ["1","2"].
            List<string> values = (list ?? "").Split(',').Select(v => v.Trim().Trim('\'')).Where(v => v != "").ToList();
            if (values.Count == 0)
            {
                return "";
            }
            // Numbering starts at the current args count. With two values already in args, the
            // result is " AND col IN (@p2,@p3)".
            int start = args.Count;
            args.AddRange(values);
            return " AND " + column + " IN (" + string.Join(",", values.Select((v, i) => "@p" + (start + i))) + ")";
        }

        public DataSet SelectCybeNixMessage(decimal messageId)
        {
            // Returns the template rows for the message ID in a DataSet.
            return Query("SELECT * FROM CYBE_NIX_MESSAGE WHERE MESSAGE_ID = @p0", messageId);
        }
    

        public bool DeleteMessageRecord(decimal messageId)
        {
            // Succeeds only if a row with that ID was deleted.
            return Execute("DELETE FROM MESSAGE_RECORD WHERE MESSAGE_ID = @p0", messageId) > 0;
        }

        public int UpdateMessageRecordRead(int messageClassId, string deptId, string oldStatus, string reader, DateTime readTime)
        {
            // The new status is fixed at '2'. Arguments bind in order: class @p0, department @p1,
            // old status @p2, reader @p3, time @p4.
            return Execute("UPDATE MESSAGE_RECORD SET MESSAGE_STATUS = '2', READER = @p3, READ_TIME = @p4 WHERE MESSAGE_CLASS_ID = @p0 AND DEPT_ID = @p1"
                + " AND MESSAGE_STATUS = @p2", messageClassId, deptId, oldStatus, reader, readTime);
        }
    }
}
