using System.Data;
using ZYHISDAL.COMM;
using ZYHISModel;
using ZYHISModel.COMM;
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
            return GetDALInstance<IMessageRecordDAL>().UpdateMessageRecordStatus(messageClassId, wardId, messageContentIdVarchar, statusList, newStatus) > 0;
        }
    }
}
