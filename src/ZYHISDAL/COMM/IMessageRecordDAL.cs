using System;
using System.Data;
using ZYHISModel.COMM;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 提示信息（表 MESSAGE_RECORD）
    /// </summary>
    public interface IMessageRecordDAL
    {
        bool InsertMessageRecord(MessageRecord messageRecord);

        /// <summary>
        /// 某类、某内容ID串的提示信息：状态在 statusList（'1','2'）中；接收科室列表、来源科室列表（带单引号的逗号列表）为空时不限，
        /// 接收科室、接收人为空或 "0" 时不限
        /// </summary>
        DataSet SelectMessageRecord(int messageClassId, string statusList, string deptIds, string sourceDeptIds, string contentIdVarchar, string deptId, string userSysId);

        /// <summary>
        /// 把某类、某科室、某内容ID串且状态在 statusList 中的提示信息改为 newStatus，返回改了的条数
        /// </summary>
        int UpdateMessageRecordStatus(int messageClassId, string deptId, string contentIdVarchar, string statusList, string newStatus);

        /// <summary>
        /// 按条件查提示信息（带类别名）：类别、状态为逗号列表，字符串条件为空时不限；
        /// 接收对象类型 0 个人、大于 0 该类型的科室消息、小于 0 两者；针对对象 -1 不限；isExpired "0" 未失效 "1" 已失效；
        /// limit 大于 0 时分页，并在第二张表 RECORD_COUNT 中给出总条数
        /// </summary>
        DataSet SelectMessageRecordsByConditions(string messageClassIds, string statusList, int messageToType, int messageAim, string userSysId,
            string userId, string deptId, string isExpired, string systemId, DateTime now, string beginTime, string endTime, string sourceDept,
            string messageKeyword, int offset, int limit);

        /// <summary>
        /// 某类提示信息：状态为逗号列表，科室、来源科室为空时不限，关键条件见 KeyCondition
        /// </summary>
        DataSet SelectMessageRecordsByClassId(int messageClassId, string statusList, int messageQueryType, string messageKeyword,
            decimal messageKeyid, string deptId, string sourceDept);

        /// <summary>
        /// 把某类、状态在 oldStatusList 中且合关键条件的提示信息改为 newStatus 并记处理结果、阅读人，返回改了的条数
        /// </summary>
        int UpdateMessageRecordByKeyConditions(int messageClassId, string messageResult, string oldStatusList, string newStatus,
            int messageQueryType, string messageKeyword, decimal messageKeyid, string reader, DateTime readTime);

        /// <summary>
        /// 把 ID 列表中状态为 oldStatus（空为不限）的提示信息改为 newStatus，记阅读人；expire 时同时人工置为失效。返回改了的条数
        /// </summary>
        int UpdateMessageRecordStatusByIds(string idList, string oldStatus, string newStatus, string reader, DateTime readTime, bool expire);

        /// <summary>
        /// 白联平台的消息模板
        /// </summary>
        DataSet SelectCybeNixMessage(decimal messageId);
    

        /// <summary>
        /// 删去一条提示信息
        /// </summary>
        bool DeleteMessageRecord(decimal messageId);

        /// <summary>
        /// 病区（接收科室）某类状态为 oldStatus 的提示信息改为已读（"2"），记阅读人与时间；返回改到的条数
        /// </summary>
        int UpdateMessageRecordRead(int messageClassId, string deptId, string oldStatus, string reader, DateTime readTime);
    }
}
