/*
 * Reads an order comment's main row and its details, and writes the main row back keyed by
 * ORDER_COMMENT_ID.
 */
using System.Data;
using ZYHISModel.DRUG;
using ZYUtilTools;

namespace ZYHISDAL.Drug
{
    public class OrderCommentDAL : AbstractDAL, IOrderCommentDAL
    {
        public OrderCommentDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet SelectOrderCommentDetail(decimal orderCommentId)
        {
            // This is an inner join, so each detail row carries its main row's MEMO and
            // FEED_BACK_MEMO, and details whose main row is missing are left out. Rows come in
            // detail ID order.
            return Query("SELECT D.*, M.MEMO, M.FEED_BACK_MEMO FROM ORDER_COMMENT_DETAIL D JOIN ORDER_COMMENT_MAIN M ON M.ORDER_COMMENT_ID = D.ORDER_COMMENT_ID"
                + " WHERE D.ORDER_COMMENT_ID = @p0 ORDER BY D.ORDER_COMMENT_DETAIL_ID", orderCommentId);
        }

        public OrderCommentMain SelectOrderCommentMain(decimal orderCommentId)
        {
            return First<OrderCommentMain>(Query("SELECT * FROM ORDER_COMMENT_MAIN WHERE ORDER_COMMENT_ID = @p0", orderCommentId));
        }

        public bool UpdateOrderCommentMain(OrderCommentMain orderCommentMain)
        {
            return Update("ORDER_COMMENT_MAIN", orderCommentMain, "ORDER_COMMENT_ID");
        }
    }
}
