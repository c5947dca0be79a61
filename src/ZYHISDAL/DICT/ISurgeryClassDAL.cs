using ZYHISModel.DICT;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 手术级别（SURGERY_CLASS）
    /// </summary>
    public interface ISurgeryClassDAL
    {
        /// <summary>
        /// 按ID取手术级别，没有时为 null
        /// </summary>
        SurgeryClass SelectSurgeryClassById(int surgeryClassId);
    }
}
