using System;

namespace ZYHISModel.IN
{
    /// <summary>
    /// 门诊患者核酸检测（表 NUCLEIC_ACID_DETECTION）
    /// </summary>
    public class NucleicAcidDetectionMZ
    {
        public decimal OutPatId { get; set; }

        public string OperatorId { get; set; }

        public string DetectionResult { get; set; }

        /// <summary>
        /// 医生录入（FLAG_DOC_INPUT）
        /// </summary>
        public bool IsDocInput { get; set; }

        public DateTime ResultTime { get; set; }

        public DateTime CreateTime { get; set; }

        public string BarCode { get; set; }

        /// <summary>
        /// 1 已采集 2 已送达 3 已接收 4 已登记 5 阴性 6 阳性 7 召回
        /// </summary>
        public int DetectionStatus { get; set; }
    }
}
