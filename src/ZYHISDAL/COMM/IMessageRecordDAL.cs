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
        /// 某类提示信息：状态在 statusList（'1','2'）中；起止时间、接收科室、接收人为空或 "0" 时不限
        /// </summary>
        DataSet SelectMessageRecord(int messageClassId, string statusList, string beginTime, string endTime, string contentIdVarchar, string deptId, string userSysId);
    }
}
