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
        /// 门诊患者结果时间在起止之间（空为不限）的检测，最近的在前
        /// </summary>
        public DataSet GetNucleicAcidDetection(decimal outPatId, string beginTime, string endTime)
        {
            return GetDALInstance<INucleicAcidDetectionDAL>().SelectNucleicAcidDetection(outPatId, beginTime, endTime);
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
            return GetDALInstance<INucleicAcidDetectionDAL>().SelectNucleicAcidDetectionZY(patInHosIds, caregiversId, barCode);
        }
    }
}
