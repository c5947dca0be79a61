using System;

namespace ZYHISModel.COMM
{
    /// <summary>
    /// 提示信息（表 MESSAGE_RECORD）
    /// </summary>
    public class MessageRecord
    {
        public decimal MessageId { get; set; }

        public int MessageClassId { get; set; }

        public string MessageTitle { get; set; }

        public string MessageContent { get; set; }

        public string MessageContentIdVarchar { get; set; }

        public string MessageStatus { get; set; }

        public int MessageToType { get; set; }

        public string DeptId { get; set; }

        public string UserSysId { get; set; }

        public string SourceDept { get; set; }

        public string SourceUser { get; set; }

        public string Reader { get; set; }

        public DateTime ReadTime { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
