/*
 * Lists every card type, valid or not, with its length, memo, invalid flag and virtual-card flag,
 * ordered by ID.
 */
using System.Data;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    public class OutCardTypeDAL : AbstractDAL, IOutCardTypeDAL
    {
        public OutCardTypeDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet SelectAllCardType()
        {
            return Query("SELECT CARD_TYPE_ID, CARD_TYPE_NAME, CARD_LENGTH, MEMO, FLAG_INVALID, ENABLE_VIRTUAL FROM OUT_CARD_TYPE ORDER BY CARD_TYPE_ID");
        }
    }
}
