/*
 * Builds the HL7 v3 message string for a department record. It uses the same fields and envelope
 * as the registration message but a different root element, interaction id and affiliated
 * organization element. ToString writes the fixed header parts, then the department, its hospital
 * and the author. Only name values pass through SecurityElement.Escape; ids, codes, address,
 * telecom and times go in as given, so they must not contain quotes, ampersands or angle brackets.
 * Unset strings come out as empty text or empty attributes.
 */
using System;
using System.Linq;
using System.Text;

namespace HISWebService.ServiceforHLHT.DTO
{
    public class PRPM_IN403010UV01
    {
         public string Id { get; set; }
         public string CreationTime { get; set; }
         /// <summary>
         /// This is a public struct field, so its members can be set in place; members left unset
         /// are null, and AppendFormat writes them as empty attributes.
         /// </summary>
         public P_Code NewDeptType;
         public string NewDeptId { get; set; }
         public string NewDeptName { get; set; }
         public string Addr { get; set; }
         /// <summary>
         /// Typed as object; AppendFormat writes it using its own ToString, and null gives an empty
         /// telecom element.
         /// </summary>
         public Object Telecom { get; set; }
        /// <summary>
        /// beginTime and endTime become the low and high values of the department's effectiveTime.
        /// </summary>
        public effectiveTime EffectiveTime;
        public string HospCode { get; set; }
         public string HospName { get; set; }
         public string UserSysId { get; set; }
         public string UserName { get; set; }
        public string SysDeptId { get; set; }
         public string SysDeptName { get; set; }

        /// <summary>
        /// Holds the values for one code element: code, display name, code system id and code
        /// system name.
        /// </summary>
        public struct P_Code
        {
            public string code;
            public string name;
            public string syscode;
            public string sysname;
        }

        public struct effectiveTime
        {
            public string beginTime;
            public string endTime;
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<PRPM_IN403010UV01 xmlns=\"urn:hl7-org:v3\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ITSVersion=\"XML_1.0\"  xsi:schemaLocation=\"urn:hl7-org:v3 ../multicacheschemas/PRPM_IN403010UV01.xsd\">");
            // Id and CreationTime are written into attributes unchanged.
            sb.AppendFormat("<id root=\"040CD76A-ED0E-400B-9FD3-60387BCDE0EB\" extension=\"{0}\"/>", Id);
            sb.AppendFormat("<creationTime value=\"{0}\"/>", CreationTime);
            sb.Append("<interactionId root=\"2.16.840.1.113883.1.6\" extension=\"PRPM_IN403010UV01\"/> ");
            sb.Append("<processingCode code=\"P\"/> ");
            sb.Append("<processingModeCode code=\"I\"/> ");
            sb.Append("<acceptAckCode code=\"AL\"/> ");
            sb.Append("<receiver typeCode=\"RCV\"> <device classCode=\"DEV\" determinerCode=\"INSTANCE\"> <id root=\"1.2.840.114350.1.13.999.567\"/> </device> </receiver> ");
            sb.Append("<sender typeCode=\"SND\"> <device classCode=\"DEV\" determinerCode=\"INSTANCE\"> <id root=\"1.2.840.114350.1.13.999.234\"/> </device> </sender>");
            sb.Append("<controlActProcess classCode=\"CACT\" moodCode=\"EVN\"> ");
            sb.Append("<code code=\"PRPM_TE401010UV01\" codeSystem=\"2.16.840.1.113883.1.6\"/>");
            sb.Append("<subject typeCode=\"SUBJ\"> <registrationRequest classCode=\"REG\" moodCode=\"RQO\"> <statusCode code=\"active\"/>");
            sb.Append("<subject1 typeCode=\"SBJ\"> <assignedEntity classCode=\"ASSIGNED \">");
            sb.AppendFormat("<id root=\"2.16.156.10011.1.26\" extension=\"{0}\"/>", NewDeptId);
            sb.AppendFormat("<code code=\"{0}\" displayName=\"{1}\" codeSystem=\"{2}\"  codeSystemName=\"{3}\"/>", NewDeptType.code, NewDeptType.name, NewDeptType.syscode, NewDeptType.sysname);
            // SecurityElement.Escape replaces <, >, &, " and ' with entities, so "Ward <A>"
            // becomes "Ward &lt;A&gt;". A null name yields null, which AppendFormat prints as
            // empty.
            sb.AppendFormat("<name>{0}</name>", System.Security.SecurityElement.Escape(NewDeptName));
            sb.AppendFormat("<addr>{0}</addr>", Addr);
            sb.AppendFormat("<telecom>{0}</telecom>", Telecom);
            sb.Append("<statusCode code=\"active\"/>");
            // EffectiveTime members are written unescaped; an unset struct gives empty low and
            // high values.
            sb.AppendFormat("<effectiveTime> <low value=\"{0}\"/> <high value=\"{1}\"/> </effectiveTime>", EffectiveTime.beginTime, EffectiveTime.endTime);
            sb.Append("<assignedPrincipalOrganization classCode=\"ORG\" determinerCode=\"INSTANCE\">");
            sb.AppendFormat("<name>{0}</name> <asAffiliate classCode=\"AFFL\"> <code/> <effectiveTime/> ", System.Security.SecurityElement.Escape(HospName));
            // The affiliated organization is written as affiliatedPrincipalOrganization, with
            // HospCode as its id and the escaped HospName repeated as its name.
            sb.AppendFormat("<affiliatedPrincipalOrganization classCode=\"ORG\" determinerCode=\"INSTANCE\"> <id root=\"2.16.156.10011.1.26\" extension=\"{0}\"/> <name>{1}</name> </affiliatedPrincipalOrganization>",
                                                                                             HospCode, System.Security.SecurityElement.Escape(HospName));
            sb.Append("</asAffiliate> </assignedPrincipalOrganization> </assignedEntity> </subject1> ");
            sb.Append("<author typeCode=\"AUT\"> <assignedEntity classCode=\"ASSIGNED\">");
            // UserSysId is written unescaped; UserName is escaped and used again two lines down as
            // the contact person name.
            sb.AppendFormat("<id root=\"2.16.156.10011.1.4\" extension=\"{0}\"/> <assignedPerson classCode=\"PSN\" determinerCode=\"INSTANCE\"> <name>{1}</name> </assignedPerson>", UserSysId, System.Security.SecurityElement.Escape(UserName));
            // representedOrganization stays open here so that contactParty nests inside it; its
            // closing tag comes in the final append.
            sb.AppendFormat("<representedOrganization classCode=\"ORG\" determinerCode=\"INSTANCE\"> <id root=\"2.16.156.10011.1.26\" extension=\"{0}\"/> <name>{1}</name>", SysDeptId, System.Security.SecurityElement.Escape(SysDeptName));
            sb.AppendFormat("<contactParty classCode=\"CON\"> <contactPerson classCode=\"PSN\" determinerCode=\"INSTANCE\"> <name>{0}</name> </contactPerson> </contactParty>", System.Security.SecurityElement.Escape(UserName));
            // Closes the open elements innermost first and must mirror the opening tags above.
            sb.Append("</representedOrganization> </assignedEntity> </author> </registrationRequest> </subject> </controlActProcess> </PRPM_IN403010UV01>");
            return sb.ToString();
        }
    }
}
