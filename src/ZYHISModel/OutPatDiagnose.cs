/*
 * Holds one diagnosis-and-visit row as plain properties: six numbered diagnosis id and name pairs,
 * separate Chinese-medicine, Western-medicine and symptom diagnoses, vital signs, and emergency
 * start and end times. SyndromeName is a read-only alias that returns DiagnoseNameSymptom.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 门诊患者诊断（表 OUT_PAT_DIAGNOSE）：一次挂号下一位医生的诊断与就诊记录
    /// </summary>
    public class OutPatDiagnose
    {
        public decimal AutoId { get; set; }

        /// <summary>
        /// OutPatId is a string here, while OutPAT.OutPatId is a decimal, so matching the two needs
        /// a conversion.
        /// </summary>
        public string OutPatId { get; set; }

        public decimal RegisterId { get; set; }

        public decimal DocRegisterId { get; set; }

        public string DocId { get; set; }

        public string DocName { get; set; }

        public string HospitalId { get; set; }

        public DateTime DiagnoseTime { get; set; }

        /// <summary>
        /// 就诊（发病）时间
        /// </summary>
        public DateTime SufferData { get; set; }

        /// <summary>
        /// Diagnoses sit in fixed slots 1 to 6 rather than in a list. Each id goes with the name
        /// that has the same number, and slots that are not set keep 0 and null.
        /// </summary>
        public decimal DiagnoseId1 { get; set; }

        public string DiagnoseName1 { get; set; }

        public decimal DiagnoseId2 { get; set; }

        public string DiagnoseName2 { get; set; }

        public decimal DiagnoseId3 { get; set; }

        public string DiagnoseName3 { get; set; }

        public decimal DiagnoseId4 { get; set; }

        public string DiagnoseName4 { get; set; }

        public decimal DiagnoseId5 { get; set; }

        public string DiagnoseName5 { get; set; }

        public decimal DiagnoseId6 { get; set; }

        public string DiagnoseName6 { get; set; }

        public decimal DiagnoseIdChinMed { get; set; }

        public string DiagnoseNameChinMed { get; set; }

        public decimal DiagnoseIdWestMed { get; set; }

        public string DiagnoseNameWestMed { get; set; }

        public decimal DiagnoseIdSymptom { get; set; }

        public string DiagnoseNameSymptom { get; set; }

        /// <summary>
        /// Both temperature fields and both blood pressure fields are strings, while Pulse,
        /// BloodSugar and PatWeight are numeric, so this class does no range check on the text
        /// values.
        /// </summary>
        public string Temperature { get; set; }

        public string TemperatureMax { get; set; }

        /// <summary>
        /// 收缩压
        /// </summary>
        public string SyatolicPressure { get; set; }

        /// <summary>
        /// 舒张压
        /// </summary>
        public string DiastolicPressure { get; set; }

        public int Pulse { get; set; }

        public decimal BloodSugar { get; set; }

        public bool FlagPregnancy { get; set; }

        public decimal PatWeight { get; set; }

        public string Memo { get; set; }

        /// <summary>
        /// 急诊（列 FLAG_EMERGENCY）
        /// </summary>
        public bool flagEmergency { get; set; }

        /// <summary>
        /// EmergencyBTime and EmergencyETime are non-nullable, so unless they are set they read
        /// DateTime.MinValue.
        /// </summary>
        public DateTime EmergencyBTime { get; set; }

        public DateTime EmergencyETime { get; set; }
    

        /// <summary>
        /// 证候名称（同 DiagnoseNameSymptom）
        /// </summary>
        public string SyndromeName
        {
            // There is no setter, so a syndrome is set through DiagnoseNameSymptom, and the two
            // values always match.
            get { return DiagnoseNameSymptom; }
        }
    }
}
