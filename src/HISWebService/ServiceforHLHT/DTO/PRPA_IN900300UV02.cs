/*
 * Builds the HL7 v3 XML query for encounter information from caller-set values. ToString emits the
 * envelope with caller-given receiver and sender ids, then three query parameters: encounter id,
 * patient id and encounter type. Each parameter pairs its value with a fixed semanticsText naming
 * the model attribute it queries. Every inserted value goes through SecurityElement.Escape, and a
 * null value leaves an empty attribute.
 */
using System.Security;
using System.Text;

namespace HISWebService.ServiceforHLHT.DTO
{
    /// <summary>
    /// 就诊信息查询消息（PRPA_IN900300UV02）
    /// </summary>
    public class PRPA_IN900300UV02
    {
        public string Id { get; set; }
        public string CreationTime { get; set; }
        /// <summary>
        /// 就诊流水号
        /// </summary>
        public string RegisterId { get; set; }
        /// <summary>
        /// 患者卡号
        /// </summary>
        public string InPatCardCode { get; set; }
        /// <summary>
        /// Fills encounterCode's code, displayName, codeSystem and codeSystemName from its code,
        /// name, syscode and sysname members.
        /// </summary>
        public PCode PatTypeCode;
        /// <summary>
        /// ReceiverId and SenderId go into the extension of the receiver and sender device ids,
        /// while the id roots stay fixed.
        /// </summary>
        public string ReceiverId { get; set; }
        public string SenderId { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<PRPA_IN900300UV02 ITSVersion=\"XML_1.0\" xmlns=\"urn:hl7-org:v3\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"urn:hl7-org:v3 ../multicacheschemas/PRPA_IN900300UV02.xsd\">");
            sb.AppendFormat("<id root=\"2.16.156.10011.0\" extension=\"{0}\"/><creationTime value=\"{1}\"/>", SecurityElement.Escape(Id), SecurityElement.Escape(CreationTime));
            sb.Append("<interactionId root=\"2.16.840.1.113883.1.6\" extension=\"PRPA_IN900300UV02\"/><processingCode code=\"P\"/><processingModeCode code=\"T\"/><acceptAckCode code=\"AL\"/>");
            sb.AppendFormat("<receiver typeCode=\"RCV\"><device classCode=\"DEV\" determinerCode=\"INSTANCE\"><id root=\"2.16.156.10011.0.1.1\" extension=\"{0}\"/></device></receiver>", SecurityElement.Escape(ReceiverId));
            sb.AppendFormat("<sender typeCode=\"SND\"><device classCode=\"DEV\" determinerCode=\"INSTANCE\"><id root=\"2.16.156.10011.0.1.2\" extension=\"{0}\"/></device></sender>", SecurityElement.Escape(SenderId));
            sb.Append("<controlActProcess classCode=\"CACT\" moodCode=\"EVN\"><code code=\"PRPA_TE900300UV02\" codeSystem=\"2.16.840.1.113883.1.6\"/><queryByParameter><statusCode code=\"new\"/><parameterList>");
            // This id root matches the one PRPA_IN402003UV02 uses for the inpatient number, and
            // the patient root on the next line matches its InPatCode root.
            sb.AppendFormat("<encounterId><value root=\"2.16.156.10011.1.12\" extension=\"{0}\"/><semanticsText>EncounterEvent.id</semanticsText></encounterId>", SecurityElement.Escape(RegisterId));
            sb.AppendFormat("<patientId><value root=\"2.16.156.10011.0.2.2\" extension=\"{0}\"/><semanticsText>Patient.id</semanticsText></patientId>", SecurityElement.Escape(InPatCardCode));
            sb.AppendFormat("<encounterCode><value code=\"{0}\" displayName=\"{1}\" codeSystem=\"{2}\" codeSystemName=\"{3}\"/><semanticsText>EncounterEvent.code</semanticsText></encounterCode>", SecurityElement.Escape(PatTypeCode.code), SecurityElement.Escape(PatTypeCode.name), SecurityElement.Escape(PatTypeCode.syscode), SecurityElement.Escape(PatTypeCode.sysname));
            sb.Append("</parameterList></queryByParameter></controlActProcess></PRPA_IN900300UV02>");
            return sb.ToString();
        }
    }
}
