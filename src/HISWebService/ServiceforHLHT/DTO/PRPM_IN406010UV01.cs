/*
 * Builds an HL7 v3 query message that asks for a department by id and name with active status.
 * ToString fills in the message id and time, puts ReceiverId and SenderId into the device ids, and
 * writes DeptId and DeptName as the query parameters; only DeptName is escaped.
 */
using System.Linq;
using System.Text;

namespace HISWebService.ServiceforHLHT.DTO
{
   public class PRPM_IN406010UV01
    {
         public string Id { get; set; }
         public string CreationTime { get; set; }
         public string DeptId { get; set; }
         public string DeptName { get; set; }
         public string ReceiverId { get; set; }
         public string SenderId { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<PRPM_IN406010UV01 xmlns=\"urn:hl7-org:v3\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ITSVersion=\"XML_1.0\" xsi:schemaLocation=\"urn:hl7-org:v3 ../multicacheschemas/PRPM_IN406010UV01.xsd\">");
            // Id and CreationTime are written unescaped.
            sb.AppendFormat("<id root=\"140CD76A-ED0E-400B-9FD3-60387BCDE0EQ\" extension=\"{0}\"/>", Id);
            sb.AppendFormat("<creationTime value=\"{0}\"/>", CreationTime);
            // One format call writes the whole header: {0} is ReceiverId and {1} is SenderId. The
            // string holds no other braces, so it formats without error; any literal brace added
            // here would have to be doubled.
            sb.AppendFormat("<versionCode code=\"V3-2007-05\"/> <interactionId extension=\"PRPM_IN406010UV01\" root=\"2.16.840.1.113883.1.6\" displayable=\"true\"/> <profileId root=\"2.16.124.113635.1.1.100.0.2.2\"/> <processingCode code=\"P\"/> <processingModeCode code=\"T\"/> <acceptAckCode code=\"AL\"/> <receiver typeCode=\"RCV\"> <device classCode=\"DEV\" determinerCode=\"INSTANCE\"> <id root=\"1.2.840.114350.1.13.999.567\" extension=\"{0}\"/> </device> </receiver> <sender typeCode=\"SND\"> <device classCode=\"DEV\" determinerCode=\"INSTANCE\"> <id root=\"1.2.840.114350.1.13.999.234\" extension=\"{1}\"/> </device> </sender> <controlActProcess classCode=\"CACT\" moodCode=\"EVN\"> <code code=\"PRPM_TE406010UV01\" codeSystem=\"2.16.840.1.113883.1.6\"/> <queryByParameterPayload><statusCode code=\"new\"/>", ReceiverId, SenderId);
            sb.AppendFormat("<organizationID> <value root=\"2.16.156.10011.1.26\" extension=\"{0}\"/> <semanticsText>AssignedEntity.id</semanticsText> </organizationID>",DeptId);
            // Escape turns markup characters into entities; a null DeptName yields null, which is
            // printed as empty.
            sb.AppendFormat("<organizationName> <value>{0}</value> <semanticsText>PrincipalOrganization.name</semanticsText> </organizationName>", System.Security.SecurityElement.Escape(DeptName));
            // The status filter is fixed to active, and the closing tags end the payload, the
            // control act and the root.
            sb.Append("<status> <value code=\"active\"/> </status> </queryByParameterPayload> </controlActProcess> </PRPM_IN406010UV01>");
            return sb.ToString();
        }
    }
}
