/*
 * Looks up and inserts doctor registration rows in DOC_REGISTER. Lookups read only rows with
 * FLAG_INVALID 0 and put the highest DOC_REGISTER_ID first, so SelectDocRegister yields the newest
 * match.
 */
using System.Data;
using ZYHISModel.OUT;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    public class DocRegisterDAL : AbstractDAL, IDocRegisterDAL
    {
        public DocRegisterDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet SelectDocRegisterId(string docId, decimal registerId)
        {
            return Query("SELECT DOC_REGISTER_ID FROM DOC_REGISTER WHERE DOC_ID = @p0 AND REGISTER_ID = @p1 AND FLAG_INVALID = 0 ORDER BY DOC_REGISTER_ID DESC",
                docId, registerId);
        }

        public DocRegister SelectDocRegister(decimal outPatId, decimal registerId, string docId)
        {
            return First<DocRegister>(Query("SELECT * FROM DOC_REGISTER WHERE OUT_PAT_ID = @p0 AND REGISTER_ID = @p1 AND DOC_ID = @p2 AND FLAG_INVALID = 0"
                + " ORDER BY DOC_REGISTER_ID DESC", outPatId, registerId, docId));
        }

        public decimal InsertDocRegister(DocRegister docRegister)
        {
            // Insert's result is returned as it is, not reduced to a bool as in the other DAL
            // inserts.
            return Insert("DOC_REGISTER", docRegister);
        }
    }
}
