using System.Data;
using ZYHISModel.DRUG;

namespace ZYHISDAL.Drug
{
    /// <summary>
    /// 医嘱点评（表 ORDER_COMMENT_MAIN、ORDER_COMMENT_DETAIL）
    /// </summary>
    public interface IOrderCommentDAL
    {
        /// <summary>
        /// 点评的问题明细，带主记录的点评意见（MEMO）与反馈意见（FEED_BACK_MEMO）
        /// </summary>
        DataSet SelectOrderCommentDetail(decimal orderCommentId);

        /// <summary>
        /// 点评主记录，没有时为 null
        /// </summary>
        OrderCommentMain SelectOrderCommentMain(decimal orderCommentId);

        /// <summary>
        /// Saves a main comment record, the counterpart of SelectOrderCommentMain; detail rows are
        /// not passed here.
        /// </summary>
        bool UpdateOrderCommentMain(OrderCommentMain orderCommentMain);
    }
}
