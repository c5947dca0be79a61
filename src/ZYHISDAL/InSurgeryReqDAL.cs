/*
 * Inserts surgery request rows in IN_SURGERY_REQ, reads them by SURGERY_REQ_ID and updates them,
 * all through the base-class helpers.
 */
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL
{
    /// <summary>
    /// 住院手术申请（IN_SURGERY_REQ）
    /// </summary>
    public class InSurgeryReqDAL : AbstractDAL, IInSurgeryReqDAL
    {
        public InSurgeryReqDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public bool InsertInSurgeryReq(InSurgeryReq surgeryReq)
        {
            return Insert("IN_SURGERY_REQ", surgeryReq) > 0;
        }

        public InSurgeryReq SelectInSurgeryReqById(decimal surgeryReqId)
        {
            // No default object is substituted, so the result is whatever First yields for an
            // empty set.
            return First<InSurgeryReq>(Query("SELECT * FROM IN_SURGERY_REQ WHERE SURGERY_REQ_ID = @p0", surgeryReqId));
        }

        public bool UpdateInSurgeryReq(InSurgeryReq surgeryReq)
        {
            // Update is keyed on SURGERY_REQ_ID, so the model must carry the id of the row to
            // change.
            return Update("IN_SURGERY_REQ", surgeryReq, "SURGERY_REQ_ID");
        }
    }
}
