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
        /// 某类提示信息：状态在 statusList 中；起止时间为空、接收科室与接收人为 "0" 时不限
        /// </summary>
        public DataSet GetMessageRecordByMessgeClassID(int messageClassId, string statusList, string beginTime, string endTime, string contentIdVarchar,
            string deptId, string userSysId)
        {
            return GetDALInstance<IMessageRecordDAL>().SelectMessageRecord(messageClassId, statusList, beginTime, endTime, contentIdVarchar, deptId, userSysId);
        }

        public bool AddMessageRecord(MessageRecord messageRecord)
        {
            return GetDALInstance<IMessageRecordDAL>().InsertMessageRecord(messageRecord);
        }
    }
}
