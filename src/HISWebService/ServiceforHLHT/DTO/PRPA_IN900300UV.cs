/*
 * Builds the HL7 v3 XML query for department-transfer information from caller-set values. ToString
 * writes the envelope, then a queryByParameter whose parameterList holds the encounter id, a time
 * range, two patient identifiers and the organization. Unlike the other messages here, the root
 * element has no schemaLocation and processingModeCode is an empty element. The receiver and
 * sender ids are also wrapped in item elements with fixed extensions. Each inserted value is
 * escaped with SecurityElement.Escape, and a null value comes out empty.
 */
using System.Security;
using System.Text;

namespace HISWebService.ServiceforHLHT.DTO
{
    /// <summary>
    /// 转科（转诊）信息查询消息（PRPA_IN900300UV）
    /// </summary>
    public class PRPA_IN900300UV
    {
        public string ID { get; set; }
        public string creationTime { get; set; }
        /// <summary>
        /// Sent as the extension of queryId at the start of queryByParameter, before the fixed
        /// statusCode new.
        /// </summary>
        public string queryId { get; set; }
        /// <summary>
        /// 就诊标识
        /// </summary>
        public string CareEventIDValueItemExtension { get; set; }
        /// <summary>
        /// EncounterTimeframeValueLow and EncounterTimeframeValueHigh become low and high of
        /// encounterTimeframe; both elements are always written, so a null bound gives an empty
        /// value attribute rather than a missing one.
        /// </summary>
        public string EncounterTimeframeValueLow { get; set; }
        public string EncounterTimeframeValueHigh { get; set; }
        /// <summary>
        /// 患者ID及其身份证号
        /// </summary>
        public string PatientIdValueItem { get; set; }
        public string PatientIdValueItemExtension { get; set; }
        /// <summary>
        /// 医疗机构
        /// </summary>
        public string ResponsibleOrganizationValueItemExtension { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<PRPA_IN900300UV ITSVersion=\"XML_1.0\" xmlns=\"urn:hl7-org:v3\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
            sb.AppendFormat("<id root=\"2.16.156.10011.2.5.1.1\" extension=\"{0}\"/><creationTime value=\"{1}\"/>", SecurityElement.Escape(ID), SecurityElement.Escape(creationTime));
            sb.Append("<interactionId root=\"2.16.156.10011.2.5.1.2\" extension=\"PRPA_IN900300UV\"/><processingCode code=\"P\"/><processingModeCode/><acceptAckCode code=\"AL\"/>");
            sb.Append("<receiver typeCode=\"RCV\"><device classCode=\"DEV\" determinerCode=\"INSTANCE\"><id><item root=\"2.16.156.10011.2.5.1.3\" extension=\"1111\"/></id></device></receiver>");
            sb.Append("<sender typeCode=\"SND\"><device classCode=\"DEV\" determinerCode=\"INSTANCE\"><id><item root=\"2.16.156.10011.2.5.1.3\" extension=\"222\"/></id></device></sender>");
            sb.AppendFormat("<controlActProcess classCode=\"CACT\" moodCode=\"EVN\"><queryByParameter><queryId extension=\"{0}\"/><statusCode code=\"new\"/><parameterList>", SecurityElement.Escape(queryId));
            sb.AppendFormat("<careEventID><value><item root=\"2.16.156.10011.1.12\" extension=\"{0}\"/></value></careEventID>", SecurityElement.Escape(CareEventIDValueItemExtension));
            sb.AppendFormat("<encounterTimeframe><value><low value=\"{0}\"/><high value=\"{1}\"/></value></encounterTimeframe>", SecurityElement.Escape(EncounterTimeframeValueLow), SecurityElement.Escape(EncounterTimeframeValueHigh));
            sb.AppendFormat("<patientId><value><item root=\"2.16.156.10011.2.5.1.4\" extension=\"{0}\"/><item root=\"2.16.156.10011.1.3\" extension=\"{1}\"/></value></patientId>", SecurityElement.Escape(PatientIdValueItem), SecurityElement.Escape(PatientIdValueItemExtension));
            sb.AppendFormat("<responsibleOrganization><value><item root=\"2.16.156.10011.1.5\" extension=\"{0}\"/></value></responsibleOrganization>", SecurityElement.Escape(ResponsibleOrganizationValueItemExtension));
            sb.Append("</parameterList></queryByParameter></controlActProcess></PRPA_IN900300UV>");
            return sb.ToString();
        }
    }
}
