using System;

namespace ZYHISModel.Message
{
    /// <summary>
    /// 待发手机短信（表 PHONE_MESSAGE）
    /// </summary>
    public class PhoneMessageModel
    {
        public decimal PhoneMessageId { get; set; }

        public string MessageContent { get; set; }

        /// <summary>
        /// 接收手机号
        /// </summary>
        public string SendPhonenum { get; set; }

        /// <summary>
        /// 发送标志：0 未发送 1 已发送
        /// </summary>
        public int SendFlag { get; set; }

        public DateTime SendTime { get; set; }

        /// <summary>
        /// 来源
        /// </summary>
        public string Sourse { get; set; }

        /// <summary>
        /// 预计发送时间
        /// </summary>
        public DateTime ExpectTime { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
