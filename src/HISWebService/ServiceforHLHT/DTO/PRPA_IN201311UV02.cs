/*
 * Serializes a full personal-information registration into a PRPA_IN201311UV02 XML string. Id and
 * CreationTime belong to the IntercommectionAbs base type and start as empty strings. Every other
 * value is read from the Patient field and its PatientPerson object graph. ToString walks that
 * graph in a fixed order, escapes each value it takes from Patient with SecurityElement.Escape,
 * and emits one asOtherIDs block per entry. Patient and every nested object it reads must be
 * non-null, or a NullReferenceException stops the build partway through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace HISWebService.ServiceforHLHT.DTO
{
    /// <summary>
    /// 注册个人基本信息接口CDA-DTO
    /// </summary>
    public class PRPA_IN201311UV02:IntercommectionAbs
    {
        /// <summary>
        /// Sets the inherited Id and CreationTime to empty strings. Patient is left unassigned and
        /// must be set before ToString runs.
        /// </summary>
        public PRPA_IN201311UV02()
        {
            Id = String.Empty;
            CreationTime = String.Empty;
        }
        /// <summary>
        /// The root of every patient value in the message. ToString reads PatientPerson and its
        /// nested objects without null checks, so each nested object must be assigned: Addr,
        /// AdministrativeGender, maritalStatus, ethnicGroup, occupation, asOtherIDs,
        /// personalRelationship, providerOrganization, beneficiary and assignedEntity.
        /// </summary>
        public P_Patient Patient;
        /// <summary>
        /// Appends fragments in document order. Fixed fragments open controlActProcess, subject,
        /// registrationRequest, subject1 and patient, and later fragments close them, so the
        /// sequence must stay intact for the XML to balance.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // The default namespace urn:hl7-org:v3 applies to every element written after the
            // root.
            sb.Append("<PRPA_IN201311UV02 xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ITSVersion=\"XML_1.0\" xmlns=\"urn:hl7-org:v3\" xsi:schemaLocation=\"urn:hl7-org:v3 ../multicacheschemas/PRPA_IN201311UV02.xsd\" >"); //消息流水号
            // Id and CreationTime are written as they are. With the constructor's defaults, both
            // attributes come out as empty strings.
            sb.AppendFormat("<id root=\"2.16.156.10011.0\" extension=\"{0}\"/>", Id); //时间戳：YYYYMMDDHHmmss
            sb.AppendFormat("<creationTime value=\"{0}\"/>", CreationTime);
            sb.Append("<interactionId root=\"2.16.840.1.113883.1.6\" extension=\"PRPA_IN201311UV02\"/>");
            sb.Append("<processingCode code=\"P\"/>"); //处理模型代码（固定值）
            sb.Append("<processingModeCode code=\"R\"/>");
            sb.Append("<acceptAckCode code=\"AL\"/>");
            sb.Append("<receiver typeCode=\"RCV\"> <device classCode=\"DEV\" determinerCode=\"INSTANCE\"> <id root=\"2.16.156.10011.0.1.1\" extension=\"2.16.156.10011.0.1.1\"/> </device> </receiver> <sender typeCode=\"SND\"> <device classCode=\"DEV\" determinerCode=\"INSTANCE\"> <id root=\"2.16.156.10011.0.1.2\" extension=\"2.16.156.10011.0.1.2\"/> </device> </sender> ");
            // Uses registrationRequest with moodCode RQO and opens the patient element, which
            // stays open until after coveredPartyOf.
            sb.Append("<controlActProcess classCode=\"CACT\" moodCode=\"EVN\"> <subject typeCode=\"SUBJ\"> <registrationRequest classCode=\"REG\" moodCode=\"RQO\"> <statusCode code=\"active\"/> <subject1 typeCode=\"SBJ\"> <patient classCode=\"PAT\"> "); //病人ID
            sb.AppendFormat("<id root=\"2.16.156.10011.0.2.2\" extension=\"{0}\"/>", System.Security.SecurityElement.Escape(Patient.Id));
            sb.Append("<statusCode code=\"active\"/>");
            sb.AppendFormat("<effectiveTime value=\"{0}\"/>", System.Security.SecurityElement.Escape(Patient.EffectiveTime)); //创建当前 ID 时间
            sb.Append("<patientPerson>");
            sb.AppendFormat("<id root=\"2.16.156.10011.1.3\" extension=\"{0}\"/>", System.Security.SecurityElement.Escape(Patient.PatientPerson.Id)); //公民身份号码
            sb.AppendFormat("<name use=\"L\">{0}</name>", System.Security.SecurityElement.Escape(Patient.PatientPerson.Name)); //姓名
            sb.AppendFormat("<telecom value=\"{0}\" use=\"H\"/>", System.Security.SecurityElement.Escape(Patient.PatientPerson.Telecom)); //电话号码
            // The placeholders are numbered out of argument order. Code fills {0} (code), Name
            // fills {1} (displayName) and CodeSystemName fills {2}, while the code system OID is
            // fixed in the literal.
            sb.AppendFormat("<administrativeGenderCode code=\"{0}\" codeSystem=\"2.16.156.10011.2.3.3.4\" codeSystemName=\"{2}\" displayName=\"{1}\"/>", System.Security.SecurityElement.Escape(Patient.PatientPerson.AdministrativeGender.Code), System.Security.SecurityElement.Escape(Patient.PatientPerson.AdministrativeGender.Name), System.Security.SecurityElement.Escape(Patient.PatientPerson.AdministrativeGender.CodeSystemName)); //GB/T2261.1
            sb.AppendFormat("<birthTime value=\"{0}\"/>", System.Security.SecurityElement.Escape(Patient.PatientPerson.BirthTime));
            // The address fields are written as child elements in a fixed order, each escaped. A
            // null field gives an empty element.
            sb.Append("<addr use=\"PUB\">"); //地址（家庭地址）
            sb.AppendFormat("<streetAddressLine partType=\"SAL\">{0}</streetAddressLine>", System.Security.SecurityElement.Escape(Patient.PatientPerson.Addr.streetAddressLine));
            sb.AppendFormat("<state language=\"CH\">{0}</state>", System.Security.SecurityElement.Escape(Patient.PatientPerson.Addr.state));
            sb.AppendFormat("<city>{0}</city>", System.Security.SecurityElement.Escape(Patient.PatientPerson.Addr.city));
            sb.AppendFormat("<county>{0}</county>", System.Security.SecurityElement.Escape(Patient.PatientPerson.Addr.county));
            sb.AppendFormat("<streetNameBase>{0}</streetNameBase>", System.Security.SecurityElement.Escape(Patient.PatientPerson.Addr.streetNameBase));
            sb.AppendFormat("<streetName>{0}</streetName>", System.Security.SecurityElement.Escape(Patient.PatientPerson.Addr.streetName));
            sb.AppendFormat("<houseNumber>{0}</houseNumber>", System.Security.SecurityElement.Escape(Patient.PatientPerson.Addr.houseNumber));
            sb.AppendFormat("<postalCode>{0}</postalCode>", System.Security.SecurityElement.Escape(Patient.PatientPerson.Addr.postalCode));
            sb.Append("</addr>");
            // For maritalStatus, ethnicGroup, occupation and beneficiary, the code system OID
            // comes from the object as {3}. The argument order is therefore Code, Name,
            // CodeSystemName, CodeSystem.
            sb.AppendFormat("<maritalStatusCode code=\"{0}\"  codeSystem=\"{3}\" codeSystemName=\"{2}\" displayName=\"{1}\"/>", System.Security.SecurityElement.Escape(Patient.PatientPerson.maritalStatus.Code), System.Security.SecurityElement.Escape(Patient.PatientPerson.maritalStatus.Name), System.Security.SecurityElement.Escape(Patient.PatientPerson.maritalStatus.CodeSystemName), System.Security.SecurityElement.Escape(Patient.PatientPerson.maritalStatus.CodeSystem)); //婚姻状况
            sb.AppendFormat("<ethnicGroupCode code=\"{0}\" codeSystemName=\"{2}\" codeSystem=\"{3}\" displayName=\"{1}\"/>", System.Security.SecurityElement.Escape(Patient.PatientPerson.ethnicGroup.Code), System.Security.SecurityElement.Escape(Patient.PatientPerson.ethnicGroup.Name), System.Security.SecurityElement.Escape(Patient.PatientPerson.ethnicGroup.CodeSystemName), System.Security.SecurityElement.Escape(Patient.PatientPerson.ethnicGroup.CodeSystem)); //民族
            // Opens asEmployee and employerOrganization, and both close after the employer's
            // contact telephone.
            sb.Append("<asEmployee classCode=\"EMP\">"); //受雇于（工作情况）
            sb.AppendFormat("<occupationCode code=\"{0}\" codeSystem=\"{3}\" codeSystemName=\"{2}\" displayName=\"{1}\"/>", System.Security.SecurityElement.Escape(Patient.PatientPerson.occupation.Code), System.Security.SecurityElement.Escape(Patient.PatientPerson.occupation.Name), System.Security.SecurityElement.Escape(Patient.PatientPerson.occupation.CodeSystemName), System.Security.SecurityElement.Escape(Patient.PatientPerson.occupation.CodeSystem)); //职业类型
            sb.Append("<employerOrganization classCode=\"ORG\" determinerCode=\"INSTANCE\">"); //雇主
            // The employer name and telephone are plain string members of PatientPerson, not a
            // nested object.
            sb.AppendFormat("<name>{0}</name>", System.Security.SecurityElement.Escape(Patient.PatientPerson.employerOrganizationName)); //雇主名称
            sb.AppendFormat("<contactParty classCode=\"CON\"><telecom value=\"{0}\" use=\"WP\"/> </contactParty>", System.Security.SecurityElement.Escape(Patient.PatientPerson.employerOrganizationContactPartyTelecom)); //雇主的电话
            sb.Append("</employerOrganization>");
            sb.Append("</asEmployee>");
            // Builds one asOtherIDs element per entry, each with its own StringBuilder, in the
            // collection's order. Two entries with Ids A and B give two blocks, A's first. An
            // empty collection adds nothing, and the Select only runs when string.Join enumerates
            // it on the next line.
            IEnumerable<string> str = Patient.PatientPerson.asOtherIDs.Select(q => new StringBuilder("<asOtherIDs classCode=\"PAT\">").AppendFormat("<id root=\"2.16.156.10011.1.19\" extension=\"{0}\"/>", System.Security.SecurityElement.Escape(q.Id)).Append("<scopingOrganization classCode=\"ORG\" determinerCode=\"INSTANCE\">").AppendFormat("<id root=\"2.16.156.10011.1.5\" extension=\"{0}\"/>", System.Security.SecurityElement.Escape(q.scopingOrganizationId)).Append("</scopingOrganization>").Append("</asOtherIDs>").ToString());
            sb.Append(string.Join("", str));
            sb.Append("<personalRelationship>");
            // The relationship code is written as element text, not as a code attribute.
            sb.AppendFormat("<code>{0}</code>", System.Security.SecurityElement.Escape(Patient.PatientPerson.personalRelationship.code));
            sb.AppendFormat("<telecom use=\"H\" value=\"{0}\"/>", System.Security.SecurityElement.Escape(Patient.PatientPerson.personalRelationship.telecom));
            sb.Append("<relationshipHolder1 classCode=\"PSN\" determinerCode=\"INSTANCE\">");
            // The relationship holder's name closes relationshipHolder1 and personalRelationship
            // in the same fragment.
            sb.AppendFormat("<name>{0}</name></relationshipHolder1></personalRelationship>", System.Security.SecurityElement.Escape(Patient.PatientPerson.personalRelationship.name));
            sb.Append("</patientPerson>");
            sb.Append("<providerOrganization classCode=\"ORG\" determinerCode=\"INSTANCE\">"); //医疗机构
            sb.AppendFormat("<id root=\"2.16.156.10011.1.5\" extension=\"{0}\"/>", System.Security.SecurityElement.Escape(Patient.PatientPerson.providerOrganization.Id)); //医疗机构 ID
            sb.AppendFormat("<name use=\"L\">{0}</name>", System.Security.SecurityElement.Escape(Patient.PatientPerson.providerOrganization.Name)); //医疗机构名称
            // providerOrganization.Code is written as the text content of contactParty.
            sb.AppendFormat("<contactParty classCode=\"CON\">{0}</contactParty>", System.Security.SecurityElement.Escape(Patient.PatientPerson.providerOrganization.Code)); //医疗机构电话
            sb.Append("</providerOrganization>");
            sb.Append("<coveredPartyOf typeCode=\"COV\">"); //覆盖参与者
            sb.Append("<coverageRecord classCode=\"COV\" moodCode=\"EVN\">");
            // The outer beneficiary carries typeCode BEN and the inner one classCode MBR. Both are
            // closed by the fragment after the code.
            sb.Append("<beneficiary typeCode=\"BEN\"><beneficiary classCode=\"MBR\">");
            sb.AppendFormat("<code code=\"{0}\" codeSystem=\"{3}\" codeSystemName=\"{2}\" displayName=\"{1}\"/>", System.Security.SecurityElement.Escape(Patient.PatientPerson.beneficiary.Code), System.Security.SecurityElement.Escape(Patient.PatientPerson.beneficiary.Name), System.Security.SecurityElement.Escape(Patient.PatientPerson.beneficiary.CodeSystemName), System.Security.SecurityElement.Escape(Patient.PatientPerson.beneficiary.CodeSystem)); //运营单位类别(自费或公费或合同单位等)
            sb.Append("</beneficiary> </beneficiary> </coverageRecord> </coveredPartyOf>");
            // Closes patient and subject1, so the author block that follows sits directly under
            // registrationRequest.
            sb.Append("</patient></subject1>");
            sb.Append("<author typeCode=\"AUT\"><assignedEntity classCode=\"ASSIGNED\">"); //创建者
            // assignedEntity is read from PatientPerson but written under author, outside the
            // patient element.
            sb.AppendFormat("<id root=\"2.16.156.10011.0.3.2\" extension=\"{0}\"/>", System.Security.SecurityElement.Escape(Patient.PatientPerson.assignedEntity.Code)); //指定者的 ID
            sb.AppendFormat("<assignedPerson classCode=\"PSN\" determinerCode=\"INSTANCE\"> <name use=\"L\">{0}</name> </assignedPerson>", System.Security.SecurityElement.Escape(Patient.PatientPerson.assignedEntity.Name)); //姓名
            // Closes author, registrationRequest, subject, controlActProcess and the root in that
            // order.
            sb.Append("</assignedEntity> </author> </registrationRequest> </subject> </controlActProcess> </PRPA_IN201311UV02>");
            return sb.ToString();
        }
    }
}
