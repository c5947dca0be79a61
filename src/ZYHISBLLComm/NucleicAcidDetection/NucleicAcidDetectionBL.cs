/*
 * Thin business layer for nucleic acid test records. Each method gets the nucleic acid detection
 * DAL from the base class and passes its arguments straight through, so filtering, ordering and
 * the handling of an empty bar code all happen in that DAL. Outpatients are keyed by outpatient ID
 * and inpatients by admission IDs, which can include caregivers, and each group has its own
 * insert, update and query calls. The MZ model goes to the outpatient calls and the ZY model to
 * the inpatient ones. Inserts and updates report success as a bool.
 */
using System.Data;
using ZYHISDAL.COMM;
using ZYHISModel;
using ZYHISModel.IN;

namespace ZYHISBLLComm.NucleicAcidDetection
{
    /// <summary>
    /// 核酸检测
    /// </summary>
    public class NucleicAcidDetectionBL : AbstractBLL
    {
        public NucleicAcidDetectionBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 门诊患者结果时间不早于 beginTime、条码为 barCode（空为不限）的检测，最近的在前
        /// </summary>
        public DataSet GetNucleicAcidDetection(decimal outPatId, string beginTime, string barCode)
        {
            // beginTime stays as text; nothing here parses or checks it.
            return GetDALInstance<INucleicAcidDetectionDAL>().SelectNucleicAcidDetection(outPatId, beginTime, barCode);
        }

        /// <summary>
        /// 记下住院患者的核酸检测
        /// </summary>
        public bool AddNucleicAcidDetectionZY(NucleicAcidDetectionZY model)
        {
            return GetDALInstance<INucleicAcidDetectionDAL>().InsertNucleicAcidDetectionZY(model);
        }

        /// <summary>
        /// 住院患者（入院ID串）的核酸检测，最近的在前；caregiversId 不大于 0 时连同各陪护人的，barCode 为空不限
        /// </summary>
        public DataSet GetNucleicAcidDetectionZY(string patInHosIds, decimal caregiversId, string barCode)
        {
            // patInHosIds is one comma-joined string and is passed on unchanged.
            return GetDALInstance<INucleicAcidDetectionDAL>().SelectNucleicAcidDetectionZY(patInHosIds, caregiversId, barCode);
        }
    

        /// <summary>
        /// 记下门诊患者的核酸检测
        /// </summary>
        public bool SaveNucleicAcidDetectionDoc(NucleicAcidDetectionMZ model)
        {
            return GetDALInstance<INucleicAcidDetectionDAL>().InsertNucleicAcidDetection(model);
        }

        /// <summary>
        /// 改门诊患者某条码的检测结果
        /// </summary>
        public bool UpdateNucleicAcidDetectionMZ(NucleicAcidDetectionMZ model)
        {
            return GetDALInstance<INucleicAcidDetectionDAL>().UpdateNucleicAcidDetection(model);
        }

        /// <summary>
        /// 改住院患者（或陪护人）某条码的检测结果
        /// </summary>
        public bool UpdateNucleicAcidDetectionZY(NucleicAcidDetectionZY model)
        {
            return GetDALInstance<INucleicAcidDetectionDAL>().UpdateNucleicAcidDetectionZY(model);
        }
    }
}
