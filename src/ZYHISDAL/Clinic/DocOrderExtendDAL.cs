/*
 * Inserts order extension rows and attaches a request form to every extension of a group's orders.
 */
using ZYHISModel.Clinic;
using ZYUtilTools;

namespace ZYHISDAL.Clinic
{
    public class DocOrderExtendDAL : AbstractDAL, IDocOrderExtendDAL
    {
        public DocOrderExtendDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public bool InsertDocOrderExtend(DocOrderExtendEntity docOrderExtend)
        {
            return Insert("DOC_ORDER_EXTEND", docOrderExtend) > 0;
        }

        public int UpdateRequestForm(decimal orderMainId, decimal requestFormId, int requestType)
        {
            // Matches rows through DOC_ORDER by ORDER_MAIN_ID and returns the count changed, which
            // is 0 for an unknown group.
            return Execute("UPDATE DOC_ORDER_EXTEND SET REQUEST_FORM_ID = @p1, REQUEST_TYPE = @p2"
                + " WHERE DOC_ORDER_ID IN (SELECT DOC_ORDER_ID FROM DOC_ORDER WHERE ORDER_MAIN_ID = @p0)", orderMainId, requestFormId, requestType);
        }
    }
}
