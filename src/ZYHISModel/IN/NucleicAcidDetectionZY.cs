/*
 * A detection row with settable properties and no logic. It has the same fields as
 * NucleicAcidDetectionMZ except for the key: PatInHosId and CaregiversId here, OutPatId there.
 */
using System;

namespace ZYHISModel.IN
{
    /// <summary>
    /// 住院患者的核酸检测（表 NUCLEIC_ACID_DETECTION_ZY）
    /// </summary>
    public class NucleicAcidDetectionZY
    {
        public decimal PatInHosId { get; set; }

        /// <summary>
        /// 陪护人，患者本人为 -1
        /// </summary>
        public decimal CaregiversId { get; set; }

        public string OperatorId { get; set; }

        public string DetectionResult { get; set; }

        /// <summary>
        /// 医生录入（存于 FLAG_DOC_INPUT）
        /// </summary>
        public bool IsDocInput { get; set; }

        public DateTime ResultTime { get; set; }

        public DateTime CreateTime { get; set; }

        public string BarCode { get; set; }

        /// <summary>
        /// Typed like NucleicAcidDetectionMZ.DetectionStatus, which lists codes 1 to 7; nothing
        /// here restricts the range.
        /// </summary>
        public int DetectionStatus { get; set; }
    }
}
