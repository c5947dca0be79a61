/*
 * Filters the full card type list in memory rather than in a query.
 */
using System.Data;
using ZYHISDAL.DICT;
using ZYHISModel;

namespace ZYHISBLLComm.Out
{
    /// <summary>
    /// 门诊卡
    /// </summary>
    public class OutCardsBLL : AbstractBLL
    {
        public OutCardsBLL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 有效且定了卡长度的卡类型，按卡长度排
        /// </summary>
        public DataTable GetCardTypeByLength()
        {
            DataView view = GetDALInstance<IOutCardTypeDAL>().SelectAllCardType().Tables[0].DefaultView;
            // The filter and ascending sort act on the view; ToTable then copies just the matching
            // rows in that order, leaving the data layer's table as it was.
            view.RowFilter = "FLAG_INVALID = 0 AND CARD_LENGTH > 0";
            view.Sort = "CARD_LENGTH";
            return view.ToTable();
        }
    }
}
