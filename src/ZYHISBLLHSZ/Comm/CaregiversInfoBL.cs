/*
 * Reads caregiver data for other callers: one caregiver by id, the valid caregiver records tied to
 * an outpatient, and an inpatient's outpatient id.
 */
using ZYHISBLLComm;
using ZYHISDAL.In;
using ZYHISModel;
using ZYHISModel.IN;

namespace ZYHISBLLHSZ.Comm
{
    /// <summary>
    /// 陪护人
    /// </summary>
    public class CaregiversInfoBL : AbstractBLL
    {
        public CaregiversInfoBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 陪护人（有效或已作废），没有时为 null
        /// </summary>
        public CaregiversInfo GetCaregiversInfoById(decimal caregiversId)
        {
            return GetDALInstance<ICaregiversInfoDAL>().SelectCaregiversInfoById(caregiversId);
        }
    

        /// <summary>
        /// 以该门诊患者身份陪护的有效陪护记录（CAREGIVERS_ID、PAT_IN_HOS_ID …）
        /// </summary>
        public System.Data.DataSet GetCaregiversInfoByOutPatId(decimal outPatId)
        {
            // The -1 arguments leave inpatient and caregiver unfiltered, and flag 0 keeps only
            // valid records, as the same query is used in FaceCaregiversInfo.
            return GetDALInstance<ICaregiversInfoDAL>().SelectCaregiversInfo(-1, "", -1, outPatId, 0);
        }

        /// <summary>
        /// 住院患者的门诊患者ID（OUT_PAT_ID），没有时为空表
        /// </summary>
        public System.Data.DataSet GetOutPatByPatInHosId(decimal patInHosId)
        {
            return GetDALInstance<IInPatsDAL>().SelectOutPatIdByPatInHosId(patInHosId);
        }
    }
}
