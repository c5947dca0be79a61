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

        /// <summary>
        /// 接收者登录名
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 是否已查阅
        /// </summary>
        public bool IsAudit { get; set; }

        /// <summary>
        /// 清除标识：0 未清除 1 已清除
        /// </summary>
        public int ClearStatus { get; set; }

        /// <summary>
        /// 关键字
        /// </summary>
        public string MessageKeyword { get; set; }

        /// <summary>
        /// 关键ID
        /// </summary>
        public decimal MessageKeyid { get; set; }

        /// <summary>
        /// 处理结果
        /// </summary>
        public string MessageResult { get; set; }

        /// <summary>
        /// 关联消息ID
        /// </summary>
        public decimal MessageRelaId { get; set; }

        /// <summary>
        /// 是否已失效
        /// </summary>
        public bool IsExpired { get; set; }

        /// <summary>
        /// 失效日期，为空时不失效
        /// </summary>
        public DateTime? ExpiredTime { get; set; }

        /// <summary>
        /// 置为失效的时间
        /// </summary>
        public DateTime? InvalidTime { get; set; }

        /// <summary>
        /// 失效方式：0 人工失效 1 系统自动失效
        /// </summary>
        public int ExpireWay { get; set; }

        /// <summary>
        /// 针对的对象：默认 -1 通用
        /// </summary>
        public int MessageAim { get; set; } = -1;

        /// <summary>
        /// 是否紧急
        /// </summary>
        public bool IsUrgency { get; set; }

        /// <summary>
        /// 是否提示
        /// </summary>
        public bool IsTip { get; set; }

        /// <summary>
        /// 危急值记录ID
        /// </summary>
        public decimal CriticalValueRecordId { get; set; }
    }
}
