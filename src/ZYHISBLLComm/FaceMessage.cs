/*
 * Reads, writes and updates prompt message records and critical value records through the message
 * record data layer. Most methods are thin pass-throughs that turn affected-row counts into
 * booleans. Times for queries and updates come from the database clock. The read-and-process
 * update has several steps: it counts the requested ids, runs both status updates on a private
 * transfer, and commits only when each update changed exactly the counted number of rows.
 */
using System;
using System.Data;
using System.Linq;
using ZYHISDAL.COMM;
using ZYHISModel;
using ZYHISModel.COMM;
using ZYHISModel.Message;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 提示信息
    /// </summary>
    public class FaceMessage : AbstractBLL
    {
        public FaceMessage(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public FaceMessage(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 某类、某内容ID串的提示信息：状态在 statusList 中；接收科室列表、来源科室列表（带单引号的逗号列表）为空时不限，
        /// 接收科室与接收人为 "0" 时不限
        /// </summary>
        public DataSet GetMessageRecordByMessgeClassID(int messageClassId, string statusList, string deptIds, string sourceDeptIds, string contentIdVarchar,
            string deptId, string userSysId)
        {
            // The current department and user arguments are passed through as given; "0" is how a
            // caller lifts those filters.
            return GetDALInstance<IMessageRecordDAL>().SelectMessageRecord(messageClassId, statusList, deptIds, sourceDeptIds, contentIdVarchar, deptId, userSysId);
        }

        public bool AddMessageRecord(MessageRecord messageRecord)
        {
            return GetDALInstance<IMessageRecordDAL>().InsertMessageRecord(messageRecord);
        }

        /// <summary>
        /// 把病区中某类、某内容参数串且状态在 statusList（如 "1,2"）中的提示信息改为 newStatus；没有这样的提示信息时为 false
        /// </summary>
        public bool ModifyMessageRecordStatusByMessageClassIdWardIdPara(int messageClassId, string wardId, string messageContentIdVarchar,
            string statusList, string newStatus)
        {
            // True when at least one row changed.
            return GetDALInstance<IMessageRecordDAL>().UpdateMessageRecordStatus(messageClassId, wardId, messageContentIdVarchar, statusList, newStatus) > 0;
        }

        /// <summary>
        /// 写入提示信息（全部字段：关键字、失效、紧急、危急值记录 …）
        /// </summary>
        public bool AddMessageRecordNew(MessageRecord messageRecord)
        {
            // Delegates to AddMessageRecord, so both entry points write the same way.
            return AddMessageRecord(messageRecord);
        }

        /// <summary>
        /// 写入危急值记录
        /// </summary>
        public bool AddCriticalValueRecord(CriticalValueRecord criticalValueRecord)
        {
            return GetDALInstance<ICriticalValueRecordDAL>().InsertCriticalValueRecord(criticalValueRecord);
        }

        /// <summary>
        /// 按条件查提示信息：类别ID串、状态串为逗号列表；接收对象类型 0 个人（按接收人）、大于 0 该类型的科室消息（按科室）、小于 0 两者；
        /// 针对对象 -1 不限；isExpired "0" 未失效 "1" 已失效；systemId 为消息类别所属系统；分页时第二张表 RECORD_COUNT 为总条数；空条件不限
        /// </summary>
        public DataSet GetMessageRecordsByConditions(string messageClassIdStr, string messageStatus, int messageToType, int messageAim, string userSysId,
            string userId, string deptId, string isExpired, string systemId, bool isFenYe, int currentPage, int pageSize, string beginTime, string endTime,
            string sourceDept, string messageKeyword)
        {
            // Paging turns a 1-based page into a row offset: page 3 of size 20 skips 40 rows and
            // takes 20. Without paging, both values are 0. The current time is also passed so
            // expiry can be judged.
            return GetDALInstance<IMessageRecordDAL>().SelectMessageRecordsByConditions(messageClassIdStr, messageStatus, messageToType, messageAim,
                userSysId, userId, deptId, isExpired, systemId, DataBaseInfo.GetDataBaseNow(), beginTime, endTime, sourceDept, messageKeyword,
                isFenYe ? (currentPage - 1) * pageSize : 0, isFenYe ? pageSize : 0);
        }

        /// <summary>
        /// 某类提示信息：查询方式 1 按关键字、2 按关键ID、3 两者、其余只按类别；状态为逗号列表，状态、科室、来源科室为空时不限
        /// </summary>
        public DataSet GetMessageRecordsByMessageClassIdNew(int messageClassId, string messageStatus, int messageQueryType, string messageKeyWord,
            decimal messageKeyid, string deptId, string sourceDeptId)
        {
            return GetDALInstance<IMessageRecordDAL>().SelectMessageRecordsByClassId(messageClassId, messageStatus, messageQueryType, messageKeyWord,
                messageKeyid, deptId, sourceDeptId);
        }

        /// <summary>
        /// 把某类、状态为 oldStatus（逗号列表，空为不限）且合关键条件的提示信息改为 newStatus，记处理结果与阅读人；没有这样的提示信息时为 false
        /// </summary>
        public bool ModifyMessageRecordByKeyConditions(int messageClassId, string messageResult, string oldStatus, string newStatus, int messageQueryType,
            string messageKeyWord, decimal messageKeyId)
        {
            // The current user is recorded as reader and the database time as the change time.
            // True only when some row changed.
            return GetDALInstance<IMessageRecordDAL>().UpdateMessageRecordByKeyConditions(messageClassId, messageResult, oldStatus, newStatus,
                messageQueryType, messageKeyWord, messageKeyId, hisDataObj.UserSysId, DataBaseInfo.GetDataBaseNow()) > 0;
        }

        /// <summary>
        /// 待办消息处理：先把要读的消息由阅读旧状态改为新状态，再把要处理的消息由处理旧状态改为新状态
        /// （PROCESS_MESSAGE 处理；IGNORE_MESSAGE 忽略，同时人工置为失效）；处理方式不认识、或有消息不在旧状态时不改任何消息，为 false
        /// </summary>
        public bool ModifyMessageRecordById(string handleWay, string idListToProcess, string idListToRead, string processStausOld, string processStausNew,
            string readStatusOld, string readStatusNew)
        {
            // Both counts are taken before any update, so malformed ids throw before anything is
            // written.
            int toRead = IdCount(idListToRead);
            int toProcess = IdCount(idListToProcess);
            // An unknown handling way blocks the call only when there are ids to process; a
            // read-only call ignores it.
            if (toProcess > 0 && handleWay != "PROCESS_MESSAGE" && handleWay != "IGNORE_MESSAGE")
            {
                return false;
            }
            DateTime now = DataBaseInfo.GetDataBaseNow();
            // A separate Transfer gathers both updates so they commit or roll back together, apart
            // from this object's own transfer.
            ITransfer localTransfer = new Transfer();
            IMessageRecordDAL dal = GetDALInstance<IMessageRecordDAL>(localTransfer);
            // Each update must change exactly as many rows as distinct ids were given. Example:
            // three ids to read, one no longer in readStatusOld, changes 2 rows, not 3, and rolls
            // back both updates. The last flag is true only for IGNORE_MESSAGE.
            if (dal.UpdateMessageRecordStatusByIds(idListToRead, readStatusOld, readStatusNew, hisDataObj.UserSysId, now, false) != toRead
                || dal.UpdateMessageRecordStatusByIds(idListToProcess, processStausOld, processStausNew, hisDataObj.UserSysId, now, handleWay == "IGNORE_MESSAGE") != toProcess)
            {
                localTransfer.RollbackTran();
                return false;
            }
            // The result is whatever committing the queued work returns.
            return localTransfer.ExecuteAll();
        }

        /// <summary>
        /// 逗号分隔的消息ID个数；ID 须为数字
        /// </summary>
        private static int IdCount(string idList)
        {
            // Blanks are skipped and duplicates merged by numeric value, so "3, 03,,4" counts 2.
            // Null counts 0. A non-numeric id makes decimal.Parse throw.
            return (idList ?? "").Split(',').Where(v => v.Trim() != "").Select(v => decimal.Parse(v.Trim())).Distinct().Count();
        }

        /// <summary>
        /// 白联平台的一条消息模板（TITLE、MESSAGE_CONTENT、ACCEPT_MARK）
        /// </summary>
        public DataSet GetCybeNixMessageById(decimal messageId)
        {
            return GetDALInstance<IMessageRecordDAL>().SelectCybeNixMessage(messageId);
        }
    

        /// <summary>
        /// 删去一条提示信息
        /// </summary>
        public bool RemoveMessageRecordById(decimal messageId)
        {
            return GetDALInstance<IMessageRecordDAL>().DeleteMessageRecord(messageId);
        }

        /// <summary>
        /// 医嘱抄转后，病区某类状态为 oldStatus（如 1 未读）的医嘱提示改为已读；有改到的为 true
        /// </summary>
        public bool ModifyCopyedDocOrderToReaded(int messageClassId, string wardId, int oldStatus)
        {
            // The old status is passed as text. The current user and database time are recorded as
            // the reader and read time.
            return GetDALInstance<IMessageRecordDAL>().UpdateMessageRecordRead(messageClassId, wardId, oldStatus.ToString(), hisDataObj.UserSysId,
                DataBaseInfo.GetDataBaseNow()) > 0;
        }
    }
}
