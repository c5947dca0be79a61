/*
 * Builds the HL7 v3 XML registration request for a new medical staff member. ToString writes the
 * envelope and a healthCareProvider block holding the staff code, title, contact, licence period,
 * person and issuing department. It then writes an author block with the operator and the
 * operator's department. The virtual Interaction property supplies the message name, which appears
 * in the root tag, schema path, interactionId, trigger code and closing tag. A subclass that
 * overrides only Interaction therefore reuses the whole body under another name. Caller values are
 * escaped with SecurityElement.Escape before insertion, and nulls come out as empty text.
 */
using System.Security;
using System.Text;

namespace HISWebService.ServiceforHLHT.DTO
{
    /// <summary>
    /// 医护人员信息新增消息（PRPM_IN301010UV01）
    /// </summary>
    public class PRPM_IN301010UV01
    {
        public string Id { get; set; }
        public string CreationTime { get; set; }
        /// <summary>
        /// 医护人员编码
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// 职称
        /// </summary>
        public PCode ProfessionalTitle;
        /// <summary>
        /// addr is escaped and written as element text, while telecom is written as a value
        /// attribute; both sit directly under healthCareProvider.
        /// </summary>
        public string addr { get; set; }
        public string telecom { get; set; }
        /// <summary>
        /// 执业有效期
        /// </summary>
        public string beginDate { get; set; }
        /// <summary>
        /// beginDate and endDate become the low and high of the provider's effectiveTime, inserted
        /// as given.
        /// </summary>
        public string endDate { get; set; }
        /// <summary>
        /// IdCard is the person's id, written under a different root from UserId; UserName becomes
        /// the person's name element.
        /// </summary>
        public string IdCard { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Fills administrativeGenderCode the same way ProfessionalTitle fills the provider code.
        /// </summary>
        public PCode AdministrativeGender;
        public string birthTime { get; set; }
        /// <summary>
        /// 所在科室
        /// </summary>
        public string DeptId { get; set; }
        /// <summary>
        /// DeptId and DeptName describe issuingOrganization; the same id root is also used for the
        /// operator's department in the author block.
        /// </summary>
        public string DeptName { get; set; }
        /// <summary>
        /// 出生地
        /// </summary>
        public string Birthplace { get; set; }
        /// <summary>
        /// 操作员及其科室
        /// </summary>
        public string UserSysId { get; set; }
        public string UserSysName { get; set; }
        public string UserSysDeptId { get; set; }
        public string UserSysDeptName { get; set; }
        /// <summary>
        /// Becomes the name of the contactPerson inside the operator's representedOrganization.
        /// </summary>
        public string UserSysDeptUserSysName { get; set; }

        /// <summary>
        /// 交互服务标识
        /// </summary>
        protected virtual string Interaction
        {
            // Read five times in ToString, so changing it changes the root tag, schema file name,
            // interactionId, trigger code and closing tag together.
            get { return "PRPM_IN301010UV01"; }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Interaction is not escaped; it must be a valid element name because it forms both
            // this opening tag and the closing tag at the end.
            sb.AppendFormat("<{0} xmlns=\"urn:hl7-org:v3\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ITSVersion=\"XML_1.0\" xsi:schemaLocation=\"urn:hl7-org:v3 ../multicacheschemas/{0}.xsd\">", Interaction);
            sb.AppendFormat("<id root=\"2.16.156.10011.0\" extension=\"{0}\"/><creationTime value=\"{1}\"/>", SecurityElement.Escape(Id), SecurityElement.Escape(CreationTime));
            sb.AppendFormat("<interactionId root=\"2.16.840.1.113883.1.6\" extension=\"{0}\"/><processingCode code=\"P\"/><processingModeCode code=\"I\"/><acceptAckCode code=\"AL\"/>", Interaction);
            sb.Append("<receiver typeCode=\"RCV\"><device classCode=\"DEV\" determinerCode=\"INSTANCE\"><id root=\"2.16.156.10011.0.1.1\" extension=\"2.16.156.10011.0.1.1\"/></device></receiver>");
            sb.Append("<sender typeCode=\"SND\"><device classCode=\"DEV\" determinerCode=\"INSTANCE\"><id root=\"2.16.156.10011.0.1.2\" extension=\"2.16.156.10011.0.1.2\"/></device></sender>");
            // The trigger event code is derived by replacing _IN with _TE: PRPM_IN301010UV01 gives
            // PRPM_TE301010UV01, and the subclass's PRPM_IN303010UV01 gives PRPM_TE303010UV01.
            sb.AppendFormat("<controlActProcess classCode=\"CACT\" moodCode=\"EVN\"><code code=\"{0}\" codeSystem=\"2.16.840.1.113883.1.6\"/>", Interaction.Replace("_IN", "_TE"));
            sb.Append("<subject typeCode=\"SUBJ\"><registrationRequest classCode=\"REG\" moodCode=\"RQO\"><statusCode code=\"active\"/><subject1 typeCode=\"SBJ\"><healthCareProvider classCode=\"PROV\">");
            sb.AppendFormat("<id root=\"2.16.156.10011.1.4\" extension=\"{0}\"/>", SecurityElement.Escape(UserId));
            sb.AppendFormat("<code code=\"{0}\" displayName=\"{1}\" codeSystem=\"{2}\" codeSystemName=\"{3}\"/>", SecurityElement.Escape(ProfessionalTitle.code), SecurityElement.Escape(ProfessionalTitle.name), SecurityElement.Escape(ProfessionalTitle.syscode), SecurityElement.Escape(ProfessionalTitle.sysname));
            sb.AppendFormat("<addr>{0}</addr><telecom value=\"{1}\"/><statusCode code=\"active\"/>", SecurityElement.Escape(addr), SecurityElement.Escape(telecom));
            sb.AppendFormat("<effectiveTime><low value=\"{0}\"/><high value=\"{1}\"/></effectiveTime>", SecurityElement.Escape(beginDate), SecurityElement.Escape(endDate));
            sb.Append("<healthCarePrincipalPerson classCode=\"PSN\" determinerCode=\"INSTANCE\">");
            sb.AppendFormat("<id root=\"2.16.156.10011.1.3\" extension=\"{0}\"/><name>{1}</name>", SecurityElement.Escape(IdCard), SecurityElement.Escape(UserName));
            sb.AppendFormat("<administrativeGenderCode code=\"{0}\" displayName=\"{1}\" codeSystem=\"{2}\" codeSystemName=\"{3}\"/>", SecurityElement.Escape(AdministrativeGender.code), SecurityElement.Escape(AdministrativeGender.name), SecurityElement.Escape(AdministrativeGender.syscode), SecurityElement.Escape(AdministrativeGender.sysname));
            sb.AppendFormat("<birthTime value=\"{0}\"/><birthplace classCode=\"BIRTHPL\"><addr>{1}</addr></birthplace></healthCarePrincipalPerson>", SecurityElement.Escape(birthTime), SecurityElement.Escape(Birthplace));
            sb.AppendFormat("<issuingOrganization classCode=\"ORG\" determinerCode=\"INSTANCE\"><id root=\"2.16.156.10011.1.26\" extension=\"{0}\"/><name>{1}</name></issuingOrganization>", SecurityElement.Escape(DeptId), SecurityElement.Escape(DeptName));
            sb.Append("</healthCareProvider></subject1><author typeCode=\"AUT\"><assignedEntity classCode=\"ASSIGNED\">");
            sb.AppendFormat("<id root=\"2.16.156.10011.1.4\" extension=\"{0}\"/><assignedPerson classCode=\"PSN\" determinerCode=\"INSTANCE\"><name>{1}</name></assignedPerson>", SecurityElement.Escape(UserSysId), SecurityElement.Escape(UserSysName));
            sb.AppendFormat("<representedOrganization classCode=\"ORG\" determinerCode=\"INSTANCE\"><id root=\"2.16.156.10011.1.26\" extension=\"{0}\"/><name>{1}</name>", SecurityElement.Escape(UserSysDeptId), SecurityElement.Escape(UserSysDeptName));
            sb.AppendFormat("<contactParty classCode=\"CON\"><contactPerson classCode=\"PSN\" determinerCode=\"INSTANCE\"><name>{0}</name></contactPerson></contactParty>", SecurityElement.Escape(UserSysDeptUserSysName));
            sb.AppendFormat("</representedOrganization></assignedEntity></author></registrationRequest></subject></controlActProcess></{0}>", Interaction);
            return sb.ToString();
        }
    }
}
