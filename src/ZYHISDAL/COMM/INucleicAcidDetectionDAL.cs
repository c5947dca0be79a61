using System.Data;
using ZYHISModel;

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
    }
}
