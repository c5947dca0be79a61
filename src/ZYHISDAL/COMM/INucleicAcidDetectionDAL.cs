using System.Data;
using ZYHISModel.IN;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 核酸检测
    /// </summary>
    public interface INucleicAcidDetectionDAL
    {
        /// <summary>
        /// 门诊患者结果时间不早于 beginTime、条码为 barCode（空为不限）的检测，最近的在前
        /// </summary>
        DataSet SelectNucleicAcidDetection(decimal outPatId, string beginTime, string barCode);

        bool InsertNucleicAcidDetectionZY(NucleicAcidDetectionZY model);

        /// <summary>
        /// 住院患者（入院ID串）的核酸检测，最近的在前；caregiversId 不大于 0 时连同各陪护人的，barCode 为空不限
        /// </summary>
        DataSet SelectNucleicAcidDetectionZY(string patInHosIds, decimal caregiversId, string barCode);
    

        /// <summary>
        /// 记下门诊患者的核酸检测
        /// </summary>
        bool InsertNucleicAcidDetection(NucleicAcidDetectionMZ model);

        /// <summary>
        /// 改门诊患者某条码的检测结果、状态、结果时间与操作人；没有时为 false
        /// </summary>
        bool UpdateNucleicAcidDetection(NucleicAcidDetectionMZ model);

        /// <summary>
        /// 改住院患者（或其陪护人）某条码的检测结果、状态、结果时间与操作人；没有时为 false
        /// </summary>
        bool UpdateNucleicAcidDetectionZY(NucleicAcidDetectionZY model);
    }
}
