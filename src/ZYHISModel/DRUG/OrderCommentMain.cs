namespace ZYHISModel.DRUG
{
    /// <summary>
    /// 医嘱点评主记录（表 ORDER_COMMENT_MAIN）
    /// </summary>
    public class OrderCommentMain
    {
        public decimal OrderCommentId { get; set; }

        public decimal PatInHosId { get; set; }

        /// <summary>
        /// 点评药师
        /// </summary>
        public string CommentSysId { get; set; }

        /// <summary>
        /// 点评意见
        /// </summary>
        public string Memo { get; set; }

        /// <summary>
        /// 医生反馈意见
        /// </summary>
        public string FeedBackMemo { get; set; }

        public string FeedBackDocSysId { get; set; }
    }
}
