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
    }
}
