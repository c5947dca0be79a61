/*
 * One message entry held entirely as strings, including ids and the 0/1 attachment flag, so
 * callers must turn numbers into text themselves. All property names are lower-camel and must be
 * used exactly as spelled.
 */
namespace ZYHISModel.IN
{
    /// <summary>
    /// 推给移动医生端的一条消息
    /// </summary>
    public class RequestParam
    {
        public string recieverId { get; set; }

        public string recieverName { get; set; }

        public string dataSourceId { get; set; }

        public string dataSourceType { get; set; }

        public string recieveDeptId { get; set; }

        /// <summary>
        /// Spelled differently from recieveDeptId; any name-based mapping has to use each spelling
        /// as it stands.
        /// </summary>
        public string reieveDeptName { get; set; }

        public string patInHosId { get; set; }

        public string messageContent { get; set; }

        /// <summary>
        /// 是否带附件：0 没有 1 有
        /// </summary>
        public string isAttachment { get; set; }

        public string messageTitle { get; set; }

        public string operatorId { get; set; }

        public string operatorDeptId { get; set; }

        public string operatorDeptName { get; set; }

        public string extendId { get; set; }

        public string structImgUrl { get; set; }
    }
}
