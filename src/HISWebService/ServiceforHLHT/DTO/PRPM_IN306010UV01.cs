/*
 * Builds the HL7 v3 XML query for medical staff details. ToString writes the envelope with
 * caller-given receiver and sender ids, then a queryByParameterPayload of four parameters: gender,
 * birth date, staff id and name. Each parameter is followed by a semanticsText taken from its
 * matching Text property, so the caller sets both the value and its descriptive text. All inserted
 * values pass through SecurityElement.Escape, and nulls leave empty attributes or elements.
 */
using System.Security;
using System.Text;

namespace HISWebService.ServiceforHLHT.DTO
{
    /// <summary>
    /// 医护人员详细信息查询消息（PRPM_IN306010UV01）
    /// </summary>
    public class PRPM_IN306010UV01
    {
        public string Id { get; set; }
        public string CreationTime { get; set; }
        /// <summary>
        /// Fills the administrativeGender value's code, displayName, codeSystem and codeSystemName
        /// from its code, name, syscode and sysname; SexText becomes that parameter's
        /// semanticsText.
        /// </summary>
        public PCode Sex;
        public string SexText { get; set; }
        /// <summary>
        /// Written as the value attribute of birthDate, with birthDateText as its semanticsText.
        /// </summary>
        public string birthDate { get; set; }
        public string birthDateText { get; set; }
        /// <summary>
        /// 医护人员编码
        /// </summary>
        public string UserId { get; set; }
        public string UserIdText { get; set; }
        /// <summary>
        /// UserName is written as element text inside name/value, not as an attribute.
        /// </summary>
        public string UserName { get; set; }
        public string UserNameText { get; set; }
        /// <summary>
        /// ReceiverId and SenderId fill the extension of the receiver and sender device ids.
        /// </summary>
        public string ReceiverId { get; set; }
        public string SenderId { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<PRPM_IN306010UV01 xmlns=\"urn:hl7-org:v3\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ITSVersion=\"XML_1.0\" xsi:schemaLocation=\"urn:hl7-org:v3 ../multicacheschemas/PRPM_IN306010UV01.xsd\">");
            sb.AppendFormat("<id root=\"2.16.156.10011.0\" extension=\"{0}\"/><creationTime value=\"{1}\"/>", SecurityElement.Escape(Id), SecurityElement.Escape(CreationTime));
            sb.Append("<interactionId root=\"2.16.840.1.113883.1.6\" extension=\"PRPM_IN306010UV01\"/><processingCode code=\"P\"/><processingModeCode code=\"T\"/><acceptAckCode code=\"AL\"/>");
            sb.AppendFormat("<receiver typeCode=\"RCV\"><device classCode=\"DEV\" determinerCode=\"INSTANCE\"><id root=\"2.16.156.10011.0.1.1\" extension=\"{0}\"/></device></receiver>", SecurityElement.Escape(ReceiverId));
            sb.AppendFormat("<sender typeCode=\"SND\"><device classCode=\"DEV\" determinerCode=\"INSTANCE\"><id root=\"2.16.156.10011.0.1.2\" extension=\"{0}\"/></device></sender>", SecurityElement.Escape(SenderId));
            sb.Append("<controlActProcess classCode=\"CACT\" moodCode=\"EVN\"><code code=\"PRPM_TE306010UV01\" codeSystem=\"2.16.840.1.113883.1.6\"/><queryByParameterPayload><statusCode code=\"new\"/>");
            sb.AppendFormat("<administrativeGender><value code=\"{0}\" displayName=\"{1}\" codeSystem=\"{2}\" codeSystemName=\"{3}\"/><semanticsText>{4}</semanticsText></administrativeGender>", SecurityElement.Escape(Sex.code), SecurityElement.Escape(Sex.name), SecurityElement.Escape(Sex.syscode), SecurityElement.Escape(Sex.sysname), SecurityElement.Escape(SexText));
            sb.AppendFormat("<birthDate><value value=\"{0}\"/><semanticsText>{1}</semanticsText></birthDate>", SecurityElement.Escape(birthDate), SecurityElement.Escape(birthDateText));
            sb.AppendFormat("<healthCareProviderId><value root=\"2.16.156.10011.1.4\" extension=\"{0}\"/><semanticsText>{1}</semanticsText></healthCareProviderId>", SecurityElement.Escape(UserId), SecurityElement.Escape(UserIdText));
            sb.AppendFormat("<name><value>{0}</value><semanticsText>{1}</semanticsText></name>", SecurityElement.Escape(UserName), SecurityElement.Escape(UserNameText));
            sb.Append("</queryByParameterPayload></controlActProcess></PRPM_IN306010UV01>");
            return sb.ToString();
        }
    }
}
