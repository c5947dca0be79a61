/*
 * Serializes one patient-registration record into a PRPA_IN201304UV02 XML string in the
 * urn:hl7-org:v3 namespace. Callers fill the public string properties and then call ToString,
 * which writes each one into a fixed position in the message. The new patient ID goes under
 * patient, and the old ID goes under an obsolete prior registration inside replacementOf. The user
 * ID and name go under custodian. A property left null comes out as an empty attribute value or an
 * empty element, because String.Format writes a null argument as nothing.
 */
using System;
using System.Linq;
using System.Text;

namespace HISWebService.ServiceforHLHT.DTO
{
    /// <summary>
    /// 病人注册接口CDA-DTO
    /// </summary>
    public class PRPA_IN201304UV02
    {
        /// <summary>
        /// 消息流水号
        /// </summary>
        public String Id { get; set; }
        /// <summary>
        /// 消息创建时间
        /// </summary>
        public String CreationTime { get; set; }
        /// <summary>
        /// 病人新ID
        /// </summary>
        public String newPatId { get; set; }
        /// <summary>
        /// 病患旧ID
        /// </summary>
        public String oldPatId { get; set; }
        /// <summary>
        /// 创建当前ID时间
        /// </summary>
        public String effectiveTime { get; set; }
        /// <summary>
        /// 病人身份证号
        /// </summary>
        public String IdCard { get; set; }
        /// <summary>
        /// 病人姓名
        /// </summary>
        public String PatName { get; set; }
        /// <summary>
        /// 用户ID
        /// </summary>
        public String UserSysId { get; set; }
        /// <summary>
        /// 用户名称
        /// </summary>
        public String UserSysName { get; set; }

        /// <summary>
        /// Builds the message by appending fragments in document order. Several fixed fragments
        /// open elements that a later fragment closes, so moving or dropping one fragment leaves
        /// the XML unbalanced.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // The default namespace declared on the root puts every later element in
            // urn:hl7-org:v3.
            sb.Append("<PRPA_IN201304UV02 xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ITSVersion=\"XML_1.0\" xsi:schemaLocation=\"urn:hl7-org:v3 ../multicacheschemas/PRPA_IN201304UV02.xsd\" xmlns=\"urn:hl7-org:v3\">");
            //消息流水号
            
                sb.AppendFormat("<id root=\"2.16.156.10011.0\" extension=\"{0}\"/>", Id);
            //创建时间
         
                sb.AppendFormat("<creationTime value=\"{0}\"/>",CreationTime);

            sb.Append("<interactionId root=\"2.16.840.1.113883.1.6\" extension=\"PRPA_IN201304UV02\"/>");

            sb.Append("<processingCode code=\"P\"/>");

            sb.Append("<processingModeCode code=\"R\"/>");

            sb.Append("<acceptAckCode code=\"AL\"/>");

            // The receiver and sender device IDs are fixed literals, and no property feeds them.
            sb.Append("<receiver typeCode=\"RCV\"> <device classCode=\"DEV\" determinerCode=\"INSTANCE\"> <id root=\"2.16.156.10011.0.1.1\" extension=\"2.16.156.10011.0.1.1\"/> </device> </receiver> <sender typeCode=\"SND\"> <device classCode=\"DEV\" determinerCode=\"INSTANCE\"> <id root=\"2.16.156.10011.0.1.2\" extension=\"2.16.156.10011.0.1.2\"/> </device> </sender> ");

            // Opens controlActProcess, subject, registrationEvent, subject1 and patient. The
            // fragment that opens custodian closes patient and subject1, and the final fragment
            // closes the rest.
            sb.Append("<controlActProcess classCode=\"CACT\" moodCode=\"EVN\"> <subject typeCode=\"SUBJ\"> <registrationEvent classCode=\"REG\" moodCode=\"EVN\"> <statusCode code=\"active\"/> <subject1 typeCode=\"SBJ\"> <patient classCode=\"PAT\">");
           
                sb.AppendFormat("<id root=\"2.16.156.10011.0.2.2\" extension=\"{0}\"/>",newPatId);

            
                sb.AppendFormat("<statusCode code=\"active\"/><effectiveTime value=\"{0}\"/>",effectiveTime);

           
                // Only IdCard, PatName and UserSysName pass through SecurityElement.Escape. It
                // turns &, <, >, quotes and apostrophes into entity references, so a name such as
                // A&B still yields well-formed XML.
                sb.AppendFormat("<patientPerson> <id root=\"2.16.156.10011.1.3\" extension=\"{0}\"/> <name use=\"L\">{1}</name> </patientPerson>",System.Security.SecurityElement.Escape(IdCard),System.Security.SecurityElement.Escape(PatName));

            sb.Append("</patient> </subject1> <custodian typeCode=\"CST\"> <assignedEntity classCode=\"ASSIGNED\">");
            
                sb.AppendFormat("<id root=\"2.16.156.10011.0.3.2\" extension=\"{0}\"/>",UserSysId);
          
                sb.AppendFormat("<assignedPerson classCode=\"PSN\" determinerCode=\"INSTANCE\"><name use=\"L\">{0}</name></assignedPerson>",System.Security.SecurityElement.Escape(UserSysName));

            // Closes custodian and opens replacementOf. There the prior registration is marked
            // obsolete and carries oldPatId under the same ID root (2.16.156.10011.0.2.2) as
            // newPatId.
            sb.Append("</assignedEntity> </custodian> <replacementOf typeCode=\"RPLC\"> <priorRegistration classCode=\"REG\" moodCode=\"EVN\"> <statusCode code=\"obsolete\"/> <subject1 typeCode=\"SBJ\">");
         
                sb.AppendFormat("<priorRegisteredRole classCode=\"PAT\"> <id root=\"2.16.156.10011.0.2.2\" extension=\"{0}\"/> </priorRegisteredRole>",oldPatId);

            // Closes every element that is still open, from subject1 up to the root, in reverse
            // order of opening.
            sb.Append("</subject1> </priorRegistration> </replacementOf> </registrationEvent> </subject> </controlActProcess> </PRPA_IN201304UV02>");
            return sb.ToString();
        }

    }
}
