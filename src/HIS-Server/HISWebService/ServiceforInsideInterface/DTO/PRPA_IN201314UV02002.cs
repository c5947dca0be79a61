/*
 * Declares two message types. PRPA_IN201314UV02 derives from PRPA_IN201311UV02 and only empties
 * the inherited header fields in its constructor. PRPA_IN201314UV02002 turns a patient record into
 * a PRPA_IN201314UV02 XML string in the same way PRPA_IN201311UV02002 does for its message: the
 * same element tree, the same fixed receiver, sender and status values, and the same Attr
 * escaping. Only the root element name and the interactionId extension differ. Callers set Id,
 * CreationTime and the full Patient graph before calling ToString, and a layout change made in one
 * builder does not carry over to the other.
 */
using System.Linq;
using System.Text;

namespace HISWebService.ServiceforHLHT.DTO
{
    /// <summary>
    /// Adds no members and overrides nothing. All behaviour apart from the empty header defaults
    /// comes from PRPA_IN201311UV02.
    /// </summary>
    public class PRPA_IN201314UV02 : PRPA_IN201311UV02
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public PRPA_IN201314UV02()
        {
            // Empties the header fields exposed by the base type, so they render as empty
            // attributes until a caller assigns them.
            this.Id = string.Empty;
            this.CreationTime = string.Empty;
        }
    }

    /// <summary>
    /// 患者住院以后，向医院信息系统反馈院内其他系统所需要的患者信息。
    /// </summary>
    public class PRPA_IN201314UV02002 : IntercommectionAbs
    {

        /// <summary>
        /// 构造函数
        /// </summary>
        public PRPA_IN201314UV02002()
        {
            // Id and CreationTime are inherited. They start empty, so an unset header yields empty
            // attributes rather than depending only on Attr's null handling.
            this.Id = string.Empty;
            this.CreationTime = string.Empty;
        }

        /// <summary>
        /// 患者实体 
        /// </summary>
        public IntercommectionAbs.P_Patient Patient; 

        /// <summary>
        /// 重写ToString输出XML字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The message is built in one StringBuilder and returned at the end. Patient and each
            // nested object read below must be non-null, because Attr guards only leaf values and
            // a null object along the path throws NullReferenceException.
            System.Text.StringBuilder Str = new System.Text.StringBuilder();
            // The root tag opened here must match the closing tag appended just before the return.
            Str.Append("<PRPA_IN201314UV02 xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ITSVersion=\"XML_1.0\">");
            Str.AppendFormat("<id root=\"2.16.156.10011.0\" extension=\"{0}\"/>",Attr(this.Id));
            Str.AppendFormat("<creationTime value=\"{0}\"/>",Attr(this.CreationTime));
            // The interactionId extension repeats the root element name. This and the root tag are
            // the only text that separates this output from the PRPA_IN201311UV02 builder.
            Str.Append("<interactionId root=\"2.16.840.1.113883.1.6\" extension=\"PRPA_IN201314UV02\"/>");
            Str.Append("<processingCode code=\"P\"/>");
            Str.Append("<processingModeCode code=\"R\"/>");
            Str.Append("<acceptAckCode code=\"AL\"/>");

            //<!-- 接收方 begin -->
            Str.Append("<receiver typeCode=\"RCV\"> ");
            // Spaces in these literals are copied into the output. The receiver and sender ids are
            // fixed literals, not fields.
            Str.Append(" <device classCode=\"DEV\" determinerCode=\"INSTANCE\"> ");
            Str.Append(" <id root=\"2.16.156.10011.0.1.1\" extension=\"2.16.156.10011.0.1.1\"/> ");
            Str.Append(" </device> ");
            Str.Append(" </receiver> ");
            //<!-- 接收方 end -->
            //<!-- 发送方 begin -->
            Str.Append(" <sender typeCode=\"SND\"> ");
            Str.Append(" <device classCode=\"DEV\" determinerCode=\"INSTANCE\"> ");
            Str.Append(" <id root=\"2.16.156.10011.0.1.2\" extension=\"2.16.156.10011.0.1.2\"/> ");
            Str.Append(" </device>  ");
            Str.Append(" </sender> ");
            //<!-- 发送方 end -->
            //<!-- 控制活动流程部件 begin -->
            Str.Append("<controlActProcess classCode=\"CACT\" moodCode=\"EVN\"> <subject typeCode=\"SUBJ\"> <registrationRequest classCode=\"REG\" moodCode=\"RQO\"> ");

            // The registration status is always active.
            Str.Append(" <statusCode code=\"active\"/> ");


            Str.Append(" <subject1 typeCode=\"SBJ\"> ");

            Str.Append(" <patient classCode=\"PAT\"> ");

            Str.Append("<id>");
            // Appended XML comments like this one are part of the returned message text.
            Str.Append("<!--就诊卡标识-->");
            // Patient is first dereferenced here, so a null Patient throws at this line. The
            // spaces around = are valid XML.
            Str.AppendFormat("<item root = \"2.16.156.10011.2.5.1.6\" extension = \"{0}\" />",Attr(Patient.Id));
            Str.Append("</id>");
            // Although the comment lists several card states, the emitted statusCode is always
            // active.
            Str.Append("<!--就诊卡状态：active-激活；作废-diable；退卡-retired-->");
            Str.Append("<statusCode code=\"active\"/>");
            Str.Append("<!--建卡日期时间-->");
            Str.Append("<effectiveTime>");
            Str.AppendFormat("<low value=\"{0}\"/>", Attr(Patient.EffectiveTime));
            Str.Append("</effectiveTime>");
            Str.Append("<patientPerson>");

            Str.Append("<!--身份证号-->");
            Str.Append("<id>");
            // Values are read from Patient.PatientPerson from here on, and a null PatientPerson
            // fails at this access.
            Str.AppendFormat("<item root=\"2.16.156.10011.1.3\" extension=\"{0}\"/>",Attr(Patient.PatientPerson.Id));
            Str.Append("</id>");
            Str.Append("<!--姓名-->");
            Str.Append("<name>");
            Str.Append("<item>");
            Str.AppendFormat("<part value=\"{0}\"/>", Attr(Patient.PatientPerson.Name));
            Str.Append("</item>");
            Str.Append("</name>");
            Str.Append("<!--联系电话-->");
            Str.Append("<telecom>");
            Str.AppendFormat("<item use=\"H\" value=\"{0}\"/>", Attr(Patient.PatientPerson.Telecom));
            Str.Append("</telecom>");
            Str.Append("<!--性别-->");
            // The gender code and display name are read independently from AdministrativeGender,
            // with no check that they agree.
            Str.AppendFormat("<administrativeGenderCode code=\"{0}\" codeSystem=\"2.16.156.10011.2.3.3.4\" codeSystemName=\"生理性别代码表(GB/T 2261.1)\">",Attr(Patient.PatientPerson.AdministrativeGender.Code));
            Str.AppendFormat("<displayName value=\"{0}\"/>", Attr(Patient.PatientPerson.AdministrativeGender.Name));
            Str.Append("</administrativeGenderCode>");
            Str.Append("<!--出生时间-->");
            Str.AppendFormat("<birthTime value=\"{0}\"/>", Attr(Patient.PatientPerson.BirthTime));
            Str.Append("<!--联系地址-->");
            Str.Append("<addr>");
            Str.Append("<item>");
            Str.Append("<!--非结构化地址（完整地址描述） -->");
            // Every address part is emitted, each from its own Addr member. A null member produces
            // value="" rather than omitting the part.
            Str.AppendFormat("<part type=\"SAL\" value=\"{0}\"/>", Attr(Patient.PatientPerson.Addr.streetAddressLine));
            Str.Append("<!--地址-省（自治区、直辖市）   -->");
            Str.AppendFormat("<part type=\"STA\" value=\"{0}\"/>", Attr(Patient.PatientPerson.Addr.state));
            Str.Append("<!--地址-市（地区）   -->");
            Str.AppendFormat("<part type=\"CTY\" value=\"{0}\"/>", Attr(Patient.PatientPerson.Addr.city));
            Str.Append("<!--地址-县（区）   -->");
            Str.AppendFormat("<part type=\"CNT\" value=\"{0}\"/>", Attr(Patient.PatientPerson.Addr.county));
            Str.Append("<!-- 地址-乡（镇、街道办事处）   -->");
            Str.AppendFormat("<part type=\"STB\" value=\"{0}\"/>", Attr(Patient.PatientPerson.Addr.streetNameBase));
            Str.Append("<!-- 地址-村（街、路、弄等）   -->");
            Str.AppendFormat("<part type=\"STR\" value=\"{0}\"/>", Attr(Patient.PatientPerson.Addr.streetName));
            Str.Append("<!-- 地址-门牌号码 -->");
            Str.AppendFormat("<part type=\"BNR\" value=\"{0}\"/>", Attr(Patient.PatientPerson.Addr.houseNumber));
            Str.Append("<!-- 邮政编码-->");
            Str.AppendFormat("<part type=\"ZIP\" value=\"{0}\"/>", Attr(Patient.PatientPerson.Addr.postalCode));
            Str.Append("</item>");
            Str.Append("</addr>");
            Str.Append("<!--婚姻状况-->");
            // Marital status, ethnic group and occupation each write a code with a fixed
            // codeSystem and then a displayName from the same object's Name.
            Str.AppendFormat("<maritalStatusCode code=\"{0}\" codeSystem=\"2.16.156.10011.2.3.3.5\" codeSystemName=\"婚姻状况代码表(GB/T 2261.2)\">",Attr(Patient.PatientPerson.maritalStatus.Code));
            Str.AppendFormat("<displayName value=\"{0}\"/>",Attr(Patient.PatientPerson.maritalStatus.Name));
            Str.Append("</maritalStatusCode>");
            Str.Append("<!--民族-->");
            Str.Append("<ethnicGroupCode>");
            Str.AppendFormat("<item code=\"{0}\" codeSystem=\"2.16.156.10011.2.3.3.3\" codeSystemName=\"民族类别代码表(GB 3304)\">",Attr(Patient.PatientPerson.ethnicGroup.Code));
            Str.AppendFormat("<displayName value=\"{0}\"/>", Attr(Patient.PatientPerson.ethnicGroup.Name));
            Str.Append("</item>");
            Str.Append("</ethnicGroupCode>");
            Str.Append("<!--职业类别代码-->");
            Str.Append("<asEmployee classCode=\"EMP\">");
            Str.AppendFormat("<occupationCode code=\"{0}\" codeSystem=\"2.16.156.10011.2.3.3.7\" codeSystemName=\"职业类别代码表(GB/T 6565)\">",Attr(Patient.PatientPerson.occupation.Code));
            Str.AppendFormat("<displayName value=\"{0}\"/>",Attr(Patient.PatientPerson.occupation.Name));
            Str.Append("</occupationCode>");
            Str.Append("<employerOrganization classCode=\"ORG\" determinerCode=\"INSTANCE\">");
            Str.Append("<!--工作单位名称-->");
            Str.Append("<name>");
            Str.Append("<item>");
            Str.AppendFormat("<part value=\"{0}\"/>",Attr(Patient.PatientPerson.employerOrganizationName));
            Str.Append("</item>");
            Str.Append("</name>");
            Str.Append("<contactParty classCode=\"CON\">");
            Str.Append("<!--工作联系电话-->");
            Str.Append("<telecom>");
            // The work phone uses use="WP". The patient's phone and the contact's phone use
            // use="H".
            Str.AppendFormat("<item use=\"WP\" value=\"{0}\"/>",Attr(Patient.PatientPerson.employerOrganizationContactPartyTelecom));
            Str.Append("</telecom>");
            Str.Append("</contactParty>");
            Str.Append("</employerOrganization>");
            Str.Append("</asEmployee>");
            Str.Append("<!--联系人-->");
            Str.Append("<personalRelationship>");
            Str.AppendFormat("<code code=\"{0}\" codeSystem=\"2.16.156.10011.2.3.3.8\" codeSystemName=\"家庭关系代码表(GB/T 4761)\">",Attr(Patient.PatientPerson.personalRelationship.code));
            // The contact relationship's displayName is always written empty and is not taken from
            // personalRelationship.
            Str.AppendFormat("<displayName value=\"\"/>");
            Str.Append("</code>");
            Str.Append("<!--联系人电话-->");
            Str.Append("<telecom>");
            Str.AppendFormat("<item use=\"H\" value=\"{0}\"/>",Attr(Patient.PatientPerson.personalRelationship.telecom));
            Str.Append("</telecom>");
            Str.Append("<relationshipHolder1 classCode=\"PSN\" determinerCode=\"INSTANCE\">");
            Str.Append("<!--联系人姓名-->");
            Str.Append("<name>");
            Str.Append("<item>");
            Str.AppendFormat("<part value=\"{0}\"/>",Attr(Patient.PatientPerson.personalRelationship.name));
            Str.Append("</item>");
            Str.Append("</name>");
            Str.Append("</relationshipHolder1>");
            Str.Append("</personalRelationship>");
            Str.Append("</patientPerson>");
            Str.Append("<providerOrganization classCode=\"ORG\" determinerCode=\"INSTANCE\">");
            Str.Append("<id>");
            // The provider organization is read from PatientPerson.providerOrganization, not
            // directly from Patient.
            Str.AppendFormat("<item root=\"2.16.156.10011.1.5\" extension=\"{0}\"/>",Attr(Patient.PatientPerson.providerOrganization.Id));
            Str.Append("</id>");
            Str.Append("<name>");
            Str.Append("<item>");
            Str.AppendFormat("<part value=\"{0}\"/>",Attr(Patient.PatientPerson.providerOrganization.Name));
            Str.Append("</item>");
            Str.Append("</name>");
            // contactParty is emitted as an empty element.
            Str.Append("<contactParty classCode=\"CON\"/>");
            Str.Append("</providerOrganization>");
            Str.Append("<!--医疗保险信息-->");
            Str.Append("<coveredPartyOf typeCode=\"COV\">");
            Str.Append("<coverageRecord classCode=\"COV\" moodCode=\"EVN\">");
            Str.Append("<beneficiary typeCode=\"BEN\">");
            // Two beneficiary elements are nested: typeCode BEN on the outer one and classCode MBR
            // on the inner one. Both close below in reverse order.
            Str.Append("<beneficiary classCode=\"MBR\">");
            Str.AppendFormat("<code code=\"{0}\" codeSystem=\"2.16.156.10011.2.3.1.248\" codeSystemName=\"医疗保险类别代码\">",Attr(Patient.PatientPerson.beneficiary.Code));
            Str.AppendFormat("<displayName value=\"{0}\"/>",Attr(Patient.PatientPerson.beneficiary.Name));
            Str.Append("</code>");
            Str.Append("</beneficiary>");
            Str.Append("</beneficiary>");
            Str.Append("</coverageRecord>");
            Str.Append("</coveredPartyOf>");
            Str.Append("</patient>");
            Str.Append("</subject1>");
            Str.Append("<author typeCode=\"AUT\">");
            Str.Append("<assignedEntity classCode=\"ASSIGNED\">");
            Str.Append("<id>");
            // The author block's id and name are taken from PatientPerson.assignedEntity.
            Str.AppendFormat("<item root=\"2.16.156.10011.1.4\" extension=\"{0}\"/>",Attr(Patient.PatientPerson.assignedEntity.Code));
            Str.Append("</id>");
            Str.Append("<assignedPerson classCode=\"PSN\" determinerCode=\"INSTANCE\">");
            Str.Append("<name>");
            Str.Append("<item>");
            Str.AppendFormat("<part value=\"{0}\"/>",Attr(Patient.PatientPerson.assignedEntity.Name));
            Str.Append("</item>");
            Str.Append("</name>");
            Str.Append("</assignedPerson>");
            Str.Append("</assignedEntity>");
            Str.Append("</author>");
            Str.Append("</registrationRequest>");
            Str.Append("</subject>");
            Str.Append("</controlActProcess>");

            //<!-- 控制活动流程部件 end -->
            Str.Append("</PRPA_IN201314UV02>");


            // Returns the text without an XML declaration, and nothing is appended after the root
            // closes.
            return Str.ToString();
        }

        /// <summary>
        /// 转义XML属性值
        /// </summary>
        private static string Attr(object value)
        {
            // Turns null into an empty string. Otherwise it calls ToString and passes the result
            // to SecurityElement.Escape, which turns &, <, >, " and ' into entity references. For
            // example, 5<6 & "x" becomes 5&lt;6 &amp; &quot;x&quot;, so a value cannot end the
            // attribute or open a tag.
            return value == null ? string.Empty : System.Security.SecurityElement.Escape(value.ToString());
        }



    }
}
