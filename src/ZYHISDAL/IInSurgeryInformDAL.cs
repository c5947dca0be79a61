/*
 * Contract for writing inpatient surgery notices and fetching one by ID; a miss is detected by
 * SurgeryReqId being 0, not by null.
 */
using ZYHISModel;

namespace ZYHISDAL
{
    /// <summary>
    /// 住院手术通知单（IN_SURGERY_INFORM）
    /// </summary>
    public interface IInSurgeryInformDAL
    {
        bool InsertInSurgeryInform(InSurgeryInform surgeryInform);

        /// <summary>
        /// 按ID取通知单；没有时为空的通知单（SurgeryReqId 为 0）
        /// </summary>
        InSurgeryInform SelectInSurgeryInformByInformId(decimal surgeryInformId);
    }
}
