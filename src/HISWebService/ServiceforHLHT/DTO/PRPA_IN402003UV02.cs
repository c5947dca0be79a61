/*
 * Builds the HL7 v3 XML message for an inpatient discharge update from values the caller sets on
 * the object. ToString is the only behaviour, and it reads every field once, in document order.
 * Free-text and code values pass through SecurityElement.Escape before insertion, so characters
 * such as <, & and quotes become entities. The envelope, receiver and sender blocks are fixed
 * text. A null string property yields an empty attribute or element, because Escape returns null
 * and AppendFormat writes a null argument as nothing.
 */
using System.Security;
using System.Text;

namespace HISWebService.ServiceforHLHT.DTO
{
    /// <summary>
    /// 住院就诊（出院）信息更新消息（PRPA_IN402003UV02）
    /// </summary>
    public class PRPA_IN402003UV02
    {
        public string Id { get; set; }
        public string CreationTime { get; set; }
        /// <summary>
        /// 住院号（就诊标识）
        /// </summary>
        public string PatInHosCode { get; set; }
        /// <summary>
        /// Public field, not a property: its code, name, syscode and sysname fill the encounter
        /// code's code, displayName, codeSystem and codeSystemName attributes, in that order.
        /// </summary>
        public PCode PatTypeCode;
        /// <summary>
        /// Written only as the high bound of effectiveTime, so the message carries no low bound;
        /// the value is inserted as given, so its format is up to the caller.
        /// </summary>
        public string PatOutHosDate { get; set; }
        public string InPatCode { get; set; }
        public string InPatName { get; set; }
        /// <summary>
        /// 出院诊断
        /// </summary>
        public PCode PatOutDiagnose;
        /// <summary>
        /// UserSysId and UserSysName fill the id extension and name of the author's assigned
        /// entity.
        /// </summary>
        public string UserSysId { get; set; }
        public string UserSysName { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // The output has no whitespace between elements, and the appends must keep tags
            // balanced, because the closing tags of the whole nest are all emitted in the last
            // Append.
            sb.Append("<PRPA_IN402003UV02 ITSVersion=\"XML_1.0\" xmlns=\"urn:hl7-org:v3\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"urn:hl7-org:v3 ../multicacheschemas/PRPA_IN402003UV02.xsd\">");
            sb.AppendFormat("<id root=\"2.16.156.10011.0\" extension=\"{0}\"/><creationTime value=\"{1}\"/>", SecurityElement.Escape(Id), SecurityElement.Escape(CreationTime));
            sb.Append("<interactionId root=\"2.16.840.1.113883.1.6\" extension=\"PRPA_IN402003UV02\"/><processingCode code=\"P\"/><processingModeCode code=\"R\"/><acceptAckCode code=\"AL\"/>");
            sb.Append("<receiver typeCode=\"RCV\"><device classCode=\"DEV\" determinerCode=\"INSTANCE\"><id root=\"2.16.156.10011.0.1.1\" extension=\"2.16.156.10011.0.1.1\"/></device></receiver>");
            sb.Append("<sender typeCode=\"SND\"><device classCode=\"DEV\" determinerCode=\"INSTANCE\"><id root=\"2.16.156.10011.0.1.2\" extension=\"2.16.156.10011.0.1.2\"/></device></sender>");
            sb.Append("<controlActProcess classCode=\"CACT\" moodCode=\"EVN\"><code code=\"PRPA_TE402003UV02\" codeSystem=\"2.16.840.1.113883.1.6\"/><subject typeCode=\"SUBJ\"><encounterEvent classCode=\"ENC\" moodCode=\"EVN\">");
            sb.AppendFormat("<id root=\"2.16.156.10011.1.12\" extension=\"{0}\"/>", SecurityElement.Escape(PatInHosCode));
            sb.AppendFormat("<code code=\"{0}\" displayName=\"{1}\" codeSystem=\"{2}\" codeSystemName=\"{3}\"/>", SecurityElement.Escape(PatTypeCode.code), SecurityElement.Escape(PatTypeCode.name), SecurityElement.Escape(PatTypeCode.syscode), SecurityElement.Escape(PatTypeCode.sysname));
            sb.AppendFormat("<statusCode code=\"completed\"/><effectiveTime><high value=\"{0}\"/></effectiveTime>", SecurityElement.Escape(PatOutHosDate));
            sb.AppendFormat("<subject typeCode=\"SBJ\"><patient classCode=\"PAT\"><id root=\"2.16.156.10011.0.2.2\" extension=\"{0}\"/><patientPerson><name use=\"L\">{1}</name></patientPerson></patient></subject>", SecurityElement.Escape(InPatCode), SecurityElement.Escape(InPatName));
            sb.AppendFormat("<author typeCode=\"AUT\"><assignedEntity classCode=\"ASSIGNED\"><id root=\"2.16.156.10011.1.4\" extension=\"{0}\"/><assignedPerson classCode=\"PSN\" determinerCode=\"INSTANCE\"><name>{1}</name></assignedPerson></assignedEntity></author>", SecurityElement.Escape(UserSysId), SecurityElement.Escape(UserSysName));
            sb.Append("<pertinentInformation typeCode=\"PERT\"><observationDx classCode=\"OBS\" moodCode=\"EVN\">");
            // The discharge diagnosis maps its four members the same way as PatTypeCode, but
            // inside observationDx under pertinentInformation.
            sb.AppendFormat("<code code=\"{0}\" displayName=\"{1}\" codeSystem=\"{2}\" codeSystemName=\"{3}\"/>", SecurityElement.Escape(PatOutDiagnose.code), SecurityElement.Escape(PatOutDiagnose.name), SecurityElement.Escape(PatOutDiagnose.syscode), SecurityElement.Escape(PatOutDiagnose.sysname));
            sb.Append("</observationDx></pertinentInformation></encounterEvent></subject></controlActProcess></PRPA_IN402003UV02>");
            return sb.ToString();
        }
    }
}
