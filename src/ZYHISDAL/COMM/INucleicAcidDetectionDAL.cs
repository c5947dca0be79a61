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
        /// 门诊患者结果时间在 [beginTime, endTime] 内（空为不限）的检测，最近的在前
        /// </summary>
        DataSet SelectNucleicAcidDetection(decimal outPatId, string beginTime, string endTime);

        bool InsertNucleicAcidDetectionZY(NucleicAcidDetectionZY model);

        /// <summary>
        /// 住院患者（入院ID串）的核酸检测，最近的在前；caregiversId 不大于 0 时连同各陪护人的，barCode 为空不限
        /// </summary>
        DataSet SelectNucleicAcidDetectionZY(string patInHosIds, decimal caregiversId, string barCode);
    }
}
