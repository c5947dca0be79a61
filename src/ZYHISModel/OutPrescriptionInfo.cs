/*
 * Holds one prescription header as plain properties: patient, card and registration ids, type and
 * status, diagnoses, herbal preparation settings, agent details and creator. PresStatus is a
 * read-only alias of PrescriptionStatus.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 门诊处方信息（表 OUT_PRESCRIPTION_INFO）：处方头与其诊断（主诊断为 DiagnoseIdWestMed，其余为 OtherDiagnoseIds）
    /// </summary>
    public class OutPrescriptionInfo
    {
        public string PresCode { get; set; }

        public decimal PatId { get; set; }

        public decimal CardId { get; set; }

        public decimal RegisterId { get; set; }

        public decimal DocRegisterId { get; set; }

        /// <summary>
        /// 西药处方、中药处方、医疗医嘱
        /// </summary>
        public string PrescriptionType { get; set; }

        /// <summary>
        /// -1 未签名 1 已签名，其他为回更的状态
        /// </summary>
        public int PrescriptionStatus { get; set; }

        public string PresCustomClassId { get; set; }

        public string PrescriptionMemo { get; set; }

        /// <summary>
        /// SufferData and CreateTime are non-nullable, so unset values read DateTime.MinValue.
        /// </summary>
        public DateTime SufferData { get; set; }

        /// <summary>
        /// PrintCount starts at 0 on a new object.
        /// </summary>
        public int PrintCount { get; set; }

        public decimal DiagnoseIdWestMed { get; set; }

        public string DiagnoseNameWestMed { get; set; }

        /// <summary>
        /// OtherDiagnoseIds and OtherDiagnoseNames are plain strings, unlike the decimal
        /// DiagnoseIdWestMed, so any list they carry is kept as text and the caller has to parse
        /// it.
        /// </summary>
        public string OtherDiagnoseIds { get; set; }

        public string OtherDiagnoseNames { get; set; }

        public decimal DiagnoseIdChinMed { get; set; }

        public string DiagnoseNameChinMed { get; set; }

        public decimal SymptomId { get; set; }

        public string SymptomName { get; set; }

        public string DiseaseSummary { get; set; }

        public string AgentName { get; set; }

        public string AgentIDCard { get; set; }

        public string DocSysId { get; set; }

        public string DeptId { get; set; }

        public string HospitalId { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>
        /// IsInvalid reads false until it is set.
        /// </summary>
        public bool IsInvalid { get; set; }

        /// <summary>
        /// 用法（用药途径）及说明
        /// </summary>
        public string UsageId { get; set; }

        public string UsageMemo { get; set; }

        /// <summary>
        /// 证候名称
        /// </summary>
        public string DiagnoseNameSymptom { get; set; }
    

        /// <summary>
        /// 中药剂数、每日剂数、加水量、煎药方法、外敷方式及说明
        /// </summary>
        public int SetCount { get; set; }

        /// <summary>
        /// The herbal fields are present on every header, whatever the PrescriptionType. On headers
        /// where nothing sets them they stay 0 or null.
        /// </summary>
        public int SetCountPerDay { get; set; }

        public decimal DecoctWithWater { get; set; }

        public decimal DecoctingMethodId { get; set; }

        public decimal OintmentSideTypeId { get; set; }

        public string OintmentSideMemo { get; set; }

        public decimal PatWeight { get; set; }

        /// <summary>
        /// 代办人电话
        /// </summary>
        public string AgentPhone { get; set; }

        /// <summary>
        /// 处方状态（同 PrescriptionStatus）
        /// </summary>
        public int PresStatus
        {
            // No setter exists, so status changes go through PrescriptionStatus, and the two
            // always match.
            get { return PrescriptionStatus; }
        }
    }
}
