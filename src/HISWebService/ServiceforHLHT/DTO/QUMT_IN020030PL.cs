/*
 * Holds the parameters of an order query and turns them into an HL7 v3 XML query message in
 * ToString. There is no constructor, so an unset property is null, and String.Format writes a null
 * argument as empty text. The header, device ids, query codes and status parameter are literals.
 * The order id, ordering doctor, time window and patient id are filled in from properties,
 * unescaped.
 */
namespace HISWebService.ServiceforHLHT.DTO
{
    public class QUMT_IN020030PL
    {
        public string Id { get; set; }
        public string CreationTime { get; set; }
        public string OrderId { get; set; }
        public string OrderDocId { get; set; }
        public string BeginDateTime { get; set; }
        public string EndDateTime { get; set; }
        public string RegisterCode { get; set; }
        public string OrderType { get; set; }
        public string ReceiverId { get; set; }
        public string SenderId { get; set; }
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("<QUMT_IN020030PL xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ITSVersion=\"XML_1.0\" xsi:schemaLocation=\"urn:hl7-org:v3 ../multicacheschemas/QUMT_IN020030PL.xsd\" xmlns=\"urn:hl7-org:v3\">");
            // Id fills both root and extension through the shared {0} placeholder. For example, Id
            // = "123" writes root="123" extension="123".
            sb.AppendFormat("<id root=\"{0}\" extension=\"{0}\"/> <creationTime value=\"{1}\"/> ", Id, CreationTime);
            sb.Append("<interactionId extension=\"QUMT_IN020030PL\" root=\"2.16.840.1.113883.1.6\" displayable=\"true\"/> <processingCode code=\"P\"/> <processingModeCode code=\"T\"/> <acceptAckCode code=\"AL\"/> <receiver typeCode=\"RCV\">");
            sb.Append("<telecom/> <device classCode=\"DEV\" determinerCode=\"INSTANCE\"> <id root=\"1.2.840.114350.1.13.999.567\"/> </device> </receiver> <sender typeCode=\"SND\"> <telecom/> <device classCode=\"DEV\" determinerCode=\"INSTANCE\"> <id root=\"1.2.840.114350.1.13.999.234\"/> </device> </sender>");
            sb.Append("<controlActProcess classCode=\"CACT\" moodCode=\"EVN\"> <code code=\"QUMT_TE020030PL\" codeSystem=\"2.16.840.1.113883.1.6\"/> <queryByParameter> <statusCode code=\"new\"/> <queryByParameterPayload> <statusCode code=\"new\"/>");
            sb.AppendFormat("<actId> <value root=\"2.16.156.10011.1.28\" extension=\"{0}\"/> <semanticsText>Act.ID</semanticsText> </actId>", OrderId);
            sb.AppendFormat("<authorId> <value root=\"2.16.156.10011.1.4\" extension=\"{0}\"/> <semanticsText>author.Entity.ID</semanticsText> </authorId>", OrderDocId);
            // BeginDateTime and EndDateTime become the low and high bounds of the query window,
            // passed through without any date formatting.
            sb.AppendFormat("<effectiveTime> <value> <low value=\"{0}\"/> <high value=\"{1}\"/> </value> <semanticsText>EffectiveTime</semanticsText> </effectiveTime>", BeginDateTime, EndDateTime);
            // RegisterCode is sent as the patient id under root 2.16.156.10011.1.12.
            sb.AppendFormat("<patientId> <value root=\"2.16.156.10011.1.12\" extension=\"{0}\"/> <semanticsText>recordTarget.Patient.ID</semanticsText> </patientId> ", RegisterCode);
            // The status parameter is always active. This final piece closes every element opened
            // above, so the pieces must stay in this order for the tags to nest.
            sb.Append("<statusCodeParam> <value code=\"active\"/> <semanticsText>StatusCode</semanticsText> </statusCodeParam> </queryByParameterPayload> </queryByParameter> </controlActProcess> </QUMT_IN020030PL>");
            return sb.ToString();
        }

    }
}
