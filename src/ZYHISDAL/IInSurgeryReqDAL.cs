/*
 * Contract for inserting, fetching by ID and updating inpatient surgery requests; unlike the
 * notice lookup, a miss returns null.
 */
using ZYHISModel;

namespace ZYHISDAL
{
    /// <summary>
    /// 住院手术申请（IN_SURGERY_REQ）
    /// </summary>
    public interface IInSurgeryReqDAL
    {
        bool InsertInSurgeryReq(InSurgeryReq surgeryReq);

        /// <summary>
        /// 按ID取手术申请，没有时为 null
        /// </summary>
        InSurgeryReq SelectInSurgeryReqById(decimal surgeryReqId);

        bool UpdateInSurgeryReq(InSurgeryReq surgeryReq);
    }
}
