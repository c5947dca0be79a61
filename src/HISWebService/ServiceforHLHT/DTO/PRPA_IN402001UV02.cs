/*
 * Builds an inpatient admission HL7 v3 message as XML text. ToString writes the header with fixed
 * receiver and sender ids, then an encounter event. The event carries the admission number,
 * patient type code, admission date and reason, patient card number and name, attending doctor,
 * ward department and hospital code. Every value is escaped with SecurityElement.Escape, and null
 * properties give empty attributes or elements.
 */
using System.Security;
using System.Text;

namespace HISWebService.ServiceforHLHT.DTO
{
    /// <summary>
    /// 住院就诊（入院登记）信息新增消息（PRPA_IN402001UV02）
    /// </summary>
    public class PRPA_IN402001UV02
    {
        public string Id { get; set; }
        public string CreationTime { get; set; }
        /// <summary>
        /// 住院号（就诊标识）
        /// </summary>
        public string PatInHosCode { get; set; }
        /// <summary>
        /// This is a public field rather than a property. ToString reads its code, name, syscode
        /// and sysname members to fill the encounter code element.
        /// </summary>
        public PCode PatTypeCode;
        /// <summary>
        /// Written unchanged as the low bound of effectiveTime, so it must already be formatted for
        /// the receiver.
        /// </summary>
        public string PatInHosDate { get; set; }
        /// <summary>
        /// Placed as the originalText of reasonCode.
        /// </summary>
        public string PatInHosMemo { get; set; }
        /// <summary>
        /// 患者卡号、姓名
        /// </summary>
        public string InPatCode { get; set; }
        public string InPatName { get; set; }
        /// <summary>
        /// 住院主治医生
        /// </summary>
        public string PatInChargeDocId { get; set; }
        public string PatInChargeDocName { get; set; }
        /// <summary>
        /// 住院科室
        /// </summary>
        public string PatInHosDeptId { get; set; }
        public string PatInHosDeptName { get; set; }
        public string HospitalCode { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<PRPA_IN402001UV02 ITSVersion=\"XML_1.0\" xmlns=\"urn:hl7-org:v3\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"urn:hl7-org:v3 ../multicacheschemas/PRPA_IN402001UV02.xsd\">");
            sb.AppendFormat("<id root=\"2.16.156.10011.0\" extension=\"{0}\"/><creationTime value=\"{1}\"/>", SecurityElement.Escape(Id), SecurityElement.Escape(CreationTime));
            sb.Append("<interactionId root=\"2.16.840.1.113883.1.6\" extension=\"PRPA_IN402001UV02\"/><processingCode code=\"P\"/><processingModeCode code=\"R\"/><acceptAckCode code=\"AL\"/>");
            // Unlike the settlement message, the receiver and sender ids here are fixed text
            // rather than properties.
            sb.Append("<receiver typeCode=\"RCV\"><device classCode=\"DEV\" determinerCode=\"INSTANCE\"><id root=\"2.16.156.10011.0.1.1\" extension=\"2.16.156.10011.0.1.1\"/></device></receiver>");
            sb.Append("<sender typeCode=\"SND\"><device classCode=\"DEV\" determinerCode=\"INSTANCE\"><id root=\"2.16.156.10011.0.1.2\" extension=\"2.16.156.10011.0.1.2\"/></device></sender>");
            sb.Append("<controlActProcess classCode=\"CACT\" moodCode=\"EVN\"><code code=\"PRPA_TE402001UV02\" codeSystem=\"2.16.840.1.113883.1.6\"/><subject typeCode=\"SUBJ\"><encounterEvent classCode=\"ENC\" moodCode=\"EVN\">");
            sb.AppendFormat("<id root=\"2.16.156.10011.1.12\" extension=\"{0}\"/>", SecurityElement.Escape(PatInHosCode));
            sb.AppendFormat("<code code=\"{0}\" displayName=\"{1}\" codeSystem=\"{2}\" codeSystemName=\"{3}\"/>", SecurityElement.Escape(PatTypeCode.code), SecurityElement.Escape(PatTypeCode.name), SecurityElement.Escape(PatTypeCode.syscode), SecurityElement.Escape(PatTypeCode.sysname));
            // The encounter status is always written as active.
            sb.AppendFormat("<statusCode code=\"active\"/><effectiveTime><low value=\"{0}\"/></effectiveTime><reasonCode><originalText>{1}</originalText></reasonCode>", SecurityElement.Escape(PatInHosDate), SecurityElement.Escape(PatInHosMemo));
            sb.AppendFormat("<subject typeCode=\"SBJ\"><patient classCode=\"PAT\"><id root=\"2.16.156.10011.0.2.2\" extension=\"{0}\"/><patientPerson><name use=\"L\">{1}</name></patientPerson></patient></subject>", SecurityElement.Escape(InPatCode), SecurityElement.Escape(InPatName));
            // The doctor's id and name sit under nested assignedPerson elements.
            sb.AppendFormat("<attender typeCode=\"ATND\"><assignedPerson classCode=\"ASSIGNED\"><id root=\"2.16.156.10011.1.4\" extension=\"{0}\"/><assignedPerson classCode=\"PSN\" determinerCode=\"INSTANCE\"><name>{1}</name></assignedPerson></assignedPerson></attender>", SecurityElement.Escape(PatInChargeDocId), SecurityElement.Escape(PatInChargeDocName));
            sb.Append("<location typeCode=\"LOC\"><serviceDeliveryLocation classCode=\"SDLOC\"><location classCode=\"PLC\" determinerCode=\"INSTANCE\">");
            // The department id and name form the location, and HospitalCode then identifies the
            // serving organization.
            sb.AppendFormat("<id root=\"2.16.156.10011.1.26\" extension=\"{0}\"/><name>{1}</name></location>", SecurityElement.Escape(PatInHosDeptId), SecurityElement.Escape(PatInHosDeptName));
            sb.AppendFormat("<serviceProviderOrganization classCode=\"ORG\" determinerCode=\"INSTANCE\"><id root=\"2.16.156.10011.1.5\" extension=\"{0}\"/></serviceProviderOrganization>", SecurityElement.Escape(HospitalCode));
            sb.Append("</serviceDeliveryLocation></location></encounterEvent></subject></controlActProcess></PRPA_IN402001UV02>");
            return sb.ToString();
        }
    }
}
