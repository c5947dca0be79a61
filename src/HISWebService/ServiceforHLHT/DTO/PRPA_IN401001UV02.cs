/*
 * Builds a PRPA_IN401001UV02 XML string for one encounter. The string holds an id, a patient-type
 * code, an effective time, a free-text reason, the patient's code and name, an assigned person,
 * and a department location with its organization. Callers set the properties and the PatTypeCode
 * field, then call ToString, the only member that reads them. Header codes, the interaction id and
 * the device ids are literals.
 */
using System.Linq;
using System.Security;
using System.Text;
using System.Xml.Serialization;

namespace HISWebService.ServiceforHLHT.DTO
{
    public class PRPA_IN401001UV02
    {
        /// <summary>
        /// Written as the extension of the message id under root 2.16.156.10011.0. There is no
        /// constructor, so this and every other string property stays null until assigned.
        /// </summary>
        public string Id          //消息流水号ID
        {
            set;
            get;
        }

        public string CreationTime //消息创建时间
        {
            set;
            get;
        }

        /// <summary>
        /// A value type holding one coded concept; ToString writes all four fields into a single
        /// code element.
        /// </summary>
        public struct P_Code
        {
           public string code;
           public string name;
           public string syscode;
           public string sysname;
        }

        /// <summary>
        /// This is a public field, not a property, so callers can assign PatTypeCode.code and the
        /// other fields in place. Through a property getter they would be changing a copy, and the
        /// compiler rejects that assignment.
        /// </summary>
        public P_Code PatTypeCode;  //病人类型代码和名称（code，codesystem，CodeSytemName，displayName即病人类型代码，病人类型代码代码系统，病人类型标识，病人类型代码名称）

        public string RegisterId        //挂号ID
        {
            set;
            get;
        }

        public string RegisterTime      //挂号日期
        {
            set;
            get;
        }

        public string RegisterMemo     //挂号备注
        {
            set;
            get;
        }

        /// <summary>
        /// Written into the code attribute of the patient id, not into a root/extension pair like
        /// the other ids.
        /// </summary>
        public string InPatCardCode    //病人ID
        {
            set;
            get;
        }

        public string InPatName     //病人姓名
        {
            set;
            get;
        }

        public string UserSysId    //操作员ID
        {
            set;
            get;
        }

        public string UserSysName   //操作员姓名
        {
            set;
            get;
        }

        public string RegisterDeptId  //挂号科室ID
        {
            set;
            get;
        }

        public string RegisterDeptName //挂号科室名称
        {
            set;
            get;
        }

        public string HospCode    //医疗机构编码

        {
            set;
            get;
        }

        /// <summary>
        /// Appends fragments in element order to one StringBuilder. The literals carry spaces and
        /// tabs between tags, so the output has whitespace between elements. Every value passes
        /// through SecurityElement.Escape, which turns &lt;, &gt;, &amp;, quotes and apostrophes
        /// into entity references, so a value cannot end an attribute or open a tag.
        /// </summary>
        public override string ToString()
        {
            StringBuilder strFormat = new StringBuilder();
            // The default namespace urn:hl7-org:v3 applies to every element below, and
            // schemaLocation points to a relative path.
            strFormat.Append(@"<PRPA_IN401001UV02 ITSVersion=""XML_1.0"" xmlns=""urn:hl7-org:v3"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:schemaLocation=""urn:hl7-org:v3 ../multicacheschemas/PRPA_IN401001UV02.xsd"">");
            strFormat.AppendFormat(@"<id root=""2.16.156.10011.0"" extension=""{0}""/> <creationTime value=""{1}""/> ", SecurityElement.Escape(Id), SecurityElement.Escape(CreationTime));
            strFormat.Append("\t" + @"<interactionId root=""2.16.840.1.113883.1.6"" extension=""PRPA_IN401001UV02""/> <processingCode code=""P""/> <processingModeCode code=""R""/> <acceptAckCode code=""AL""/> <receiver typeCode=""RCV""> <device classCode=""DEV"" determinerCode=""INSTANCE""> <id root=""2.16.156.10011.0.1.1"" extension=""2.16.156.10011.0.1.1""/> </device> </receiver> <sender typeCode=""RSP""> <device classCode=""CER"" determinerCode=""INSTANCE""> <id root=""2.16.156.10011.0.1.2"" extension=""2.16.156.10011.0.1.2""/> </device> </sender> ");
            strFormat.Append("\t" + @"<controlActProcess classCode=""CACT"" moodCode=""APT""> <subject typeCode=""SUBJ""> <encounterEvent classCode=""ENC"" moodCode=""EVN""> ");
            strFormat.AppendFormat(@"<id root=""2.16.156.10011.0.5.1"" extension=""{0}""/>", SecurityElement.Escape(RegisterId));
            // The arguments are indexed out of field order: code goes to code, name to
            // displayName, syscode to codeSystem and sysname to codeSystemName. For example, code
            // 01, name X, syscode S and sysname N give code="01" codeSystem="S" codeSystemName="N"
            // displayName="X".
            strFormat.AppendFormat(@"<code code=""{0}"" codeSystem=""{2}"" codeSystemName=""{3}"" displayName=""{1}""/>", SecurityElement.Escape(PatTypeCode.code), SecurityElement.Escape(PatTypeCode.name), SecurityElement.Escape(PatTypeCode.syscode), SecurityElement.Escape(PatTypeCode.sysname));
            strFormat.AppendFormat(@"<statusCode code=""active""/> <effectiveTime value=""{0}""/> ", SecurityElement.Escape(RegisterTime));
            strFormat.AppendFormat(@"<reasonCode> <originalText>{0}</originalText> </reasonCode> ", SecurityElement.Escape(RegisterMemo));
            // The patient name here, and the operator and department names below, are written as
            // element text; the same escaping applies.
            strFormat.AppendFormat(@"<subject typeCode=""SBJ"" contextControlCode=""OP""> <patient classCode=""PAT""> <id code=""{0}""/> <patientPerson> <name use=""L"">{1}</name> </patientPerson> </patient> </subject> ", SecurityElement.Escape(InPatCardCode), SecurityElement.Escape(InPatName));
            strFormat.AppendFormat(@"<consultant typeCode=""CON""> <assignedPerson classCode=""ASSIGNED""> <id root=""2.16.156.10011.0.3.2"" extension=""{0}""/> <assignedPerson classCode=""PSN"" determinerCode=""INSTANCE""> <name>{1}</name> </assignedPerson> </assignedPerson> </consultant>", SecurityElement.Escape(UserSysId), SecurityElement.Escape(UserSysName));
            // The location and serviceDeliveryLocation opened here are closed only by the final
            // append, after the organization id is written.
            strFormat.Append(@"<location typeCode=""ORG""> <time/> <serviceDeliveryLocation classCode=""SDLOC""> <statusCode code=""active""/> <location classCode=""PLC"" determinerCode=""INSTANCE""> ");
            strFormat.AppendFormat(@"<id root=""2.16.156.10011.0.4.2"" extension=""{0}""/> <name>{1}</name> </location> ", SecurityElement.Escape(RegisterDeptId), SecurityElement.Escape(RegisterDeptName));
            strFormat.AppendFormat(@"<serviceProviderOrganization classCode=""ORG"" determinerCode=""INSTANCE""> <id root=""2.16.156.10011.1.5"" extension=""{0}""/> </serviceProviderOrganization>", SecurityElement.Escape(HospCode));
            strFormat.Append(@"</serviceDeliveryLocation> </location> </encounterEvent> </subject> </controlActProcess> </PRPA_IN401001UV02>");
            return strFormat.ToString();
        }
    }
}
