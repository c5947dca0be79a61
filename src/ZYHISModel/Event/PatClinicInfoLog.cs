/*
 * A log row made only of settable properties. A fresh instance has Birthdate and CreateTime at
 * DateTime.MinValue and ids at zero or null, so every value the log should record has to be copied
 * in explicitly.
 */
using System;

namespace ZYHISModel.Event
{
    /// <summary>
    /// 患者临床信息变更日志（表 PAT_CLINIC_INFO_LOG）：安床、换医师、改护理等级时记下的当时信息
    /// </summary>
    public class PatClinicInfoLog
    {
        public decimal LogId { get; set; }

        public decimal PatInHosId { get; set; }

        public DateTime Birthdate { get; set; }

        public string Telphone { get; set; }

        public string PatClinicId { get; set; }

        public string ChiefDocId { get; set; }

        public string PatInChargeDocId { get; set; }

        public string InHosDocId { get; set; }

        public string ManageBedNurseId { get; set; }

        /// <summary>
        /// An int code; no range is checked here.
        /// </summary>
        public int NursingClass { get; set; }

        public int PatCondition { get; set; }

        /// <summary>
        /// Decimal, the same type as DiagNoSis.DiagnosisId, so values can be assigned between the
        /// two without a cast.
        /// </summary>
        public decimal PatMainDiagnoseId { get; set; }

        public string PatInDemo1 { get; set; }

        public string PatInDemo2 { get; set; }

        public string PatInDemo3 { get; set; }

        /// <summary>
        /// 来源：2 病历系统
        /// </summary>
        public int DataSource { get; set; }

        public string OperatorId { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
