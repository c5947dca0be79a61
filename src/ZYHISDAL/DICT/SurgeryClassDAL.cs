/*
 * Fetches one surgery class by its ID and converts the row into a SurgeryClass through the base
 * class's First helper.
 */
using ZYHISModel.DICT;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 手术级别（SURGERY_CLASS）
    /// </summary>
    public class SurgeryClassDAL : AbstractDAL, ISurgeryClassDAL
    {
        public SurgeryClassDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public SurgeryClass SelectSurgeryClassById(int surgeryClassId)
        {
            return First<SurgeryClass>(Query("SELECT * FROM SURGERY_CLASS WHERE SURGERY_CLASS_ID = @p0", surgeryClassId));
        }
    }
}
