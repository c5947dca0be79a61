/*
 * Inserts and reads surgery notice rows in IN_SURGERY_INFORM through the base-class helpers.
 */
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL
{
    /// <summary>
    /// 住院手术通知单（IN_SURGERY_INFORM）
    /// </summary>
    public class InSurgeryInformDAL : AbstractDAL, IInSurgeryInformDAL
    {
        public InSurgeryInformDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public bool InsertInSurgeryInform(InSurgeryInform surgeryInform)
        {
            return Insert("IN_SURGERY_INFORM", surgeryInform) > 0;
        }

        public InSurgeryInform SelectInSurgeryInformByInformId(decimal surgeryInformId)
        {
            // Never returns null: when no row matches, a new empty InSurgeryInform is returned.
            // Callers must therefore check its fields, not test for null.
            return First<InSurgeryInform>(Query("SELECT * FROM IN_SURGERY_INFORM WHERE SURGERY_INFORM_ID = @p0", surgeryInformId)) ?? new InSurgeryInform();
        }
    }
}
