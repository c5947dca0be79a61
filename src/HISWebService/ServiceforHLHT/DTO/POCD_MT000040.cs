/*
 * Renders one inpatient order as a ClinicalDocument XML string in the urn:hl7-org:v3 namespace.
 * Callers fill the patient, hospital, location, order and per-role properties, then call ToString,
 * which appends fixed markup and property values in document order to one StringBuilder. The
 * nested P_Code struct carries a code, its display name and its code system for gender, order type
 * and order class. Each call generates a new document id and stamps the current local time, so two
 * calls on the same object give different output.
 */
using System;
using System.Linq;
using System.Text;

namespace HISWebService.ServiceforHLHT.DTO
{
    public class POCD_MT000040
    {
        public POCD_MT000040()
        { }

        /// <summary>
        /// 患者院内唯一标识符
        /// </summary>
        public string InPatCode { get; set; }

        /// <summary>
        ///电子通讯地址：患者住院电话
        /// </summary>
        public string Telecom { get; set; }

        /// <summary>
        /// 患者身份证号码
        /// </summary>
        public string CardId { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string PatName { get; set; }

        /// <summary>
        /// 性别
        /// </summary>
        public P_Code Sex;

        /// <summary>
        /// 年龄
        /// </summary>
        public string[] Age { get; set; }

        /// <summary>
        /// 医院代码
        /// </summary>
        public string HospCode { get; set; }

        /// <summary>
        /// 医院名称
        /// </summary>
        public string HospName { get; set; }

        /// <summary>
        /// 医嘱开立时间
        /// </summary>
        public string OrderTime { get; set; }

        /// <summary>
        /// 医嘱开立人ID
        /// </summary>
        public string OrderSysId { get; set; }

        /// <summary>
        /// 医嘱开立人姓名
        /// </summary>
        public string OrderSysName { get; set; }

        /// <summary>
        /// 床位ID
        /// </summary>
        public string BedId { get; set; }

        /// <summary>
        /// 床位名称
        /// </summary>
        public string BedName { get; set; }

        /// <summary>
        /// 病区ID
        /// </summary>
        public string WardId { get; set; }

        /// <summary>
        /// 病区名称
        /// </summary>
        public string WardName { get; set; }

        /// <summary>
        /// 科室ID
        /// </summary>
        public string DeptId { get; set; }

        /// <summary>
        /// 科室名称
        /// </summary>
        public string DeptName { get; set; }

        /// <summary>
        /// 医嘱类别枚举值
        /// </summary>
        public P_Code OrderType;

        /// <summary>
        /// 医嘱子类型,医嘱项目类型
        /// </summary>
        public P_Code OrderClass;

        /// <summary>
        /// 医嘱项目内容
        /// </summary>
        public string OrderContent { get; set; }

        /// <summary>
        /// 医嘱开始时间
        /// </summary>
        public string BeginTime { get; set; }

        /// <summary>
        /// 医嘱结束时间
        /// </summary>
        public string EndTime { get; set; }

        /// <summary>
        /// 开立者
        /// </summary>
        public string[] Author { get; set; }

        /// <summary>
        /// 审核者
        /// </summary>
        public string[] Participant { get; set; }

        /// <summary>
        /// 核对者
        /// </summary>
        public string[] OrderCheck { get; set; }

        /// <summary>
        /// 停止者
        /// </summary>
        public string[] OrderStop { get; set; }

        /// <summary>
        /// 取消者
        /// </summary>
        public string[] OrderCancel { get; set; }

        /// <summary>
        /// 执行状态
        /// </summary>
        public string OrderState { get; set; }

        /// <summary>
        /// 执行者
        /// </summary>
        public string[] OrderExec { get; set; }

        /// <summary>
        /// 处方药品组号
        /// </summary>
        public string DrugOrderId { get; set; }

        /// <summary>
        /// 电子申请单编号
        /// </summary>
        public string InspAppId { get; set; }

        /// <summary>
        /// Writes the document in a single pass, and each AppendFormat fills its placeholders by
        /// position, so a placeholder index with no matching argument throws FormatException. Only
        /// PatName and OrderContent go through SecurityElement.Escape, which turns &lt;, &gt;,
        /// &amp;, quotes and apostrophes into entities. All other values are inserted as given, and
        /// null values become empty text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            // Guid.NewGuid with format N gives 32 hex digits without hyphens as the document id
            // extension, so the id is unique per call rather than per order.
            str.AppendFormat(@" <ClinicalDocument xmlns=""urn:hl7-org:v3"" xmlns:mif=""urn:hl7-org:v3/mif"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:schemaLocation=""urn:hl7-org:v3 ..\sdschemas\SDA.xsd""> <realmCode code=""CN""/> <typeId root=""2.16.840.1.113883.1.3"" extension=""POCD_MT000040""/> <templateId root=""2.16.156.10011.2.1.1.72""/> <id root=""2.16.156.10011.1.1"" extension=""{0}""/> <code code=""C0052"" codeSystem=""2.16.156.10011.2.4"" codeSystemName=""卫生信息共享文档规范编码体系""/> <title>住院医嘱</title>", Guid.NewGuid().ToString("N"));
            // effectiveTime is the local clock at rendering time, formatted as 14 digits from year
            // to second with no separators; it is not taken from OrderTime or BeginTime.
            str.AppendFormat(@" <effectiveTime value=""{0}""/> <confidentialityCode code=""N"" codeSystem=""2.16.840.1.113883.5.25"" codeSystemName=""Confidentiality"" displayName=""正常访问保密级别""/> <languageCode code=""zh-CN""/> <setId/> <versionNumber/> <recordTarget typeCode=""RCT"" contextControlCode=""OP""> <patientRole classCode=""PAT"">", DateTime.Now.ToString("yyyyMMddHHmmss"));
            str.AppendFormat(@"<id root=""2.16.156.10011.1.12"" extension=""{0}""/> <telecom value=""{1}""/> <patient classCode=""PSN"" determinerCode=""INSTANCE""> ",InPatCode,Telecom);
            str.AppendFormat(@"<id root=""2.16.156.10011.1.3"" extension=""{0}""/>",CardId);
            str.AppendFormat(@"<name>{0}</name>",System.Security.SecurityElement.Escape(PatName));
            // Sex is a struct field, so if it was never set all four members are null and the
            // attributes come out empty instead of failing.
            str.AppendFormat(@"<administrativeGenderCode code=""{0}""  displayName=""{1}"" codeSystem=""{2}"" codeSystemName=""{3}""/>",Sex.code,Sex.name,Sex.syscode,Sex.sysname);
            // Age must have at least two elements, with index 0 the value and index 1 the unit. A
            // null array throws NullReferenceException, and a shorter one throws
            // IndexOutOfRangeException.
            str.AppendFormat(@"<age value=""{0}"" unit=""{1}""/></patient>",Age[0],Age[1]);
            // HospCode and HospName appear twice: here as the patient's provider organization and
            // again below as the custodian.
            str.AppendFormat(@"<providerOrganization><id root=""2.16.156.10011.1.5"" extension=""{0}""/><name>{1}</name></providerOrganization>",HospCode,HospName);
            str.Append(@"</patientRole></recordTarget> <author typeCode=""AUT"" contextControlCode=""OP"">");
            // The document-level author comes from OrderTime, OrderSysId and OrderSysName, while
            // the order-level author inside the entry is taken from the Author array instead.
            str.AppendFormat(@"<time value=""{0}""/>",OrderTime);
            str.AppendFormat(@"<assignedAuthor classCode=""ASSIGNED""> <id root=""2.16.156.10011.1.7"" extension=""{0}""/> <code displayName=""医嘱开立者""/> <assignedPerson> <name>{1}</name> </assignedPerson> </assignedAuthor></author>", OrderSysId,OrderSysName);
            str.Append(@" <custodian typeCode=""CST""> <assignedCustodian classCode=""ASSIGNED""> <representedCustodianOrganization classCode=""ORG"" determinerCode=""INSTANCE"">");
            str.AppendFormat(@"<id root=""2.16.156.10011.1.5"" extension=""{0}""/><name>{1}</name>",HospCode,HospName);
            // Opens a chain of nested wholeOrganization elements, each inside the previous one's
            // asOrganizationPartOf. The chain runs bed, then a fixed level, then ward, then
            // department as the outermost.
            str.Append(@"</representedCustodianOrganization></assignedCustodian></custodian><relatedDocument typeCode=""RPLC""><parentDocument><id/><setId/><versionNumber/></parentDocument></relatedDocument><componentOf typeCode=""COMP""><encompassingEncounter classCode=""ENC"" moodCode=""EVN""><code/><effectiveTime/><location typeCode=""LOC""> <healthCareFacility classCode=""SDLOC""><serviceProviderOrganization classCode=""ORG"" determinerCode=""INSTANCE""><asOrganizationPartOf classCode=""PART""><wholeOrganization classCode=""ORG"" determinerCode=""INSTANCE""> ");
            str.AppendFormat(@"<id root=""2.16.156.10011.1.22"" extension=""{0}""/><name>{1}</name>", BedId,BedName);
            str.Append(@"<asOrganizationPartOf classCode=""PART""><wholeOrganization classCode=""ORG"" determinerCode=""INSTANCE"">");
            // The middle level's id extension is the literal -1 with an empty name; no property
            // feeds it.
            str.Append(@"<id root=""2.16.156.10011.1.21"" extension=""-1""/><name></name><asOrganizationPartOf classCode=""PART""><wholeOrganization classCode=""ORG"" determinerCode=""INSTANCE"">");
            str.AppendFormat(@"<id root=""2.16.156.10011.1.27"" extension=""{0}""/><name>{1}</name>", WardId,WardName);
            // Department is the only level opened and closed in one call; the ward, fixed and bed
            // levels stay open until the closing run that follows.
            str.AppendFormat(@"<asOrganizationPartOf classCode=""PART""><wholeOrganization classCode=""ORG"" determinerCode=""INSTANCE""><id root=""2.16.156.10011.1.26"" extension=""{0}""/><name>{1}</name></wholeOrganization></asOrganizationPartOf>",DeptId,DeptName);
            // Closes the three still-open wholeOrganization/asOrganizationPartOf pairs innermost
            // first (ward, fixed level, bed), then the location wrapper, and starts the structured
            // body with a vital-signs section.
            str.Append(@"</wholeOrganization> </asOrganizationPartOf> </wholeOrganization> </asOrganizationPartOf> </wholeOrganization> </asOrganizationPartOf> </serviceProviderOrganization> </healthCareFacility> </location> </encompassingEncounter> </componentOf> <component> <structuredBody> <component> <section> <code code=""8716-3"" codeSystem=""2.16.840.1.113883.6.1"" codeSystemName=""LOINC"" displayName=""VITAL SIGNS""/> <text/> <entry> <observation classCode=""OBS"" moodCode=""EVN"">");
            str.Append(@"<code code=""DE04.10.188.00"" codeSystem=""2.16.156.10011.2.2.1"" codeSystemName=""卫生信息数据元目录"" displayName=""体重""/>");
            // The weight value is a constant 0.00 kg. With no placeholders and no arguments, this
            // AppendFormat just appends the literal.
            str.AppendFormat(@"<value xsi:type=""PQ"" value=""0.00"" unit=""kg""/>");
            str.Append(@"</observation> </entry> </section> </component> <component> <section><code code=""46209-3"" codeSystem=""2.16.840.1.113883.6.1"" displayName=""Provider Orders"" codeSystemName=""LOINC""/> <text/> <entry> <observation classCode=""OBS"" moodCode=""EVN""><code code=""DE06.00.286.00"" displayName=""医嘱类别"" codeSystem=""2.16.156.10011.2.2.1"" codeSystemName=""卫生信息数据元目录""/>");
            // OrderType fills all four attributes of the order category value, and OrderClass does
            // the same for the item type below.
            str.AppendFormat(@"<value xsi:type=""CD"" code=""{0}"" displayName=""{1}"" codeSystem=""{2}"" codeSystemName=""{3}""/>",OrderType.code,OrderType.name,OrderType.syscode,OrderType.sysname);
            // The organizer groups item type, content, role participants and relationships, and
            // stays open until the final closing line.
            str.Append(@"</observation> </entry> <entry> <organizer classCode=""CLUSTER"" moodCode=""EVN""> <statusCode/> <component> <observation classCode=""OBS"" moodCode=""EVN""> <code code=""DE06.00.289.00"" displayName=""医嘱项目类型"" codeSystem=""2.16.156.10011.2.2.1"" codeSystemName=""卫生信息数据元目录""/>");
            str.AppendFormat(@"<value xsi:type=""CD"" code=""{0}"" displayName=""{1}"" codeSystem=""{2}"" codeSystemName=""{3}""/>",OrderClass.code,OrderClass.name,OrderClass.syscode,OrderClass.sysname);
            str.Append(@"</observation> </component> <component> <observation classCode=""OBS"" moodCode=""EVN""> <code code=""DE06.00.288.00"" displayName=""医嘱项目内容"" codeSystem=""2.16.156.10011.2.2.1"" codeSystemName=""卫生信息数据元目录""/>");
            // BeginTime and EndTime become the low and high bounds unescaped; OrderContent alone
            // is escaped before becoming the element text.
            str.AppendFormat(@"<effectiveTime> <low value=""{0}""/> <high value=""{1}""/> </effectiveTime><value xsi:type=""ST"">{2}</value>",BeginTime,EndTime,System.Security.SecurityElement.Escape(OrderContent));
            // Author is passed as the whole params array, so a string[] binds element by element:
            // [0] time, [1] id, [2] name, [3] organization name. It needs at least four elements
            // or AppendFormat throws FormatException, a null array throws ArgumentNullException,
            // and extra elements are ignored.
            str.AppendFormat(@"<author> <time value=""{0}""/> <assignedAuthor> <id root=""2.16.156.10011.1.4"" extension=""{1}""/> <code displayName=""医嘱开立者""/> <assignedPerson> <name>{2}</name> </assignedPerson> <representedOrganization> <name>{3}</name> </representedOrganization> </assignedAuthor> </author>",Author);
            // Participant, OrderCheck, OrderStop and OrderCancel each bind the same way with three
            // slots: [0] time, [1] id, [2] name. Each emits a participant with the same typeCode,
            // told apart only by the code displayName.
            str.AppendFormat(@"<participant typeCode=""ATND""> <time value=""{0}""/><participantRole classCode=""ASSIGNED""><id root=""2.16.156.10011.1.4"" extension=""{1}""/><code displayName=""医嘱审核人""/><playingEntity classCode=""PSN"" determinerCode=""INSTANCE""><name>{2}</name></playingEntity></participantRole></participant>",Participant);
            str.AppendFormat(@"<participant typeCode=""ATND""> <time value=""{0}""/> <participantRole classCode=""ASSIGNED""> <id root=""2.16.156.10011.1.4"" extension=""{1}""/> <code displayName=""医嘱核对人""/> <playingEntity classCode=""PSN"" determinerCode=""INSTANCE""> <name>{2}</name> </playingEntity> </participantRole> </participant>",OrderCheck);
            str.AppendFormat(@"<participant typeCode=""ATND""> <time value=""{0}""/> <participantRole classCode=""ASSIGNED""> <id root=""2.16.156.10011.1.4"" extension=""{1}""/> <code displayName=""医嘱停止人""/> <playingEntity classCode=""PSN"" determinerCode=""INSTANCE""> <name>{2}</name> </playingEntity> </participantRole> </participant>",OrderStop);
            str.AppendFormat(@"<participant typeCode=""ATND""> <time value=""{0}""/> <participantRole classCode=""ASSIGNED""> <id root=""2.16.156.10011.1.4"" extension=""{1}""/> <code displayName=""医嘱取消人""/> <playingEntity classCode=""PSN"" determinerCode=""INSTANCE""> <name>{2}</name> </playingEntity> </participantRole> </participant>",OrderCancel);
            // The remark observation always has an empty value; no property feeds it.
            str.Append(@"<entryRelationship typeCode=""COMP""> <observation classCode=""OBS"" moodCode=""EVN""> <code code=""DE06.00.179.00"" displayName=""医嘱备注信息"" codeSystem=""2.16.156.10011.2.2.1"" codeSystemName=""卫生信息数据元目录""/> <value xsi:type=""ST""></value> </observation> </entryRelationship>");
            str.Append(@"<entryRelationship typeCode=""COMP""> <observation classCode=""OBS"" moodCode=""EVN""> <code code=""DE06.00.290.00"" displayName=""医嘱执行状态"" codeSystem=""2.16.156.10011.2.2.1"" codeSystemName=""卫生信息数据元目录""/>");
            // OrderState is the execution-status text, and the performer element opened here is
            // closed by the next call.
            str.AppendFormat(@"<value xsi:type=""ST"">{0}</value><performer>",OrderState);
            // OrderExec binds like Author and needs four elements: time, id, name and organization
            // name.
            str.AppendFormat(@"<time value=""{0}""/><assignedEntity><id root=""2.16.156.10011.1.4"" extension=""{1}""/><code displayName=""医嘱执行者""/><assignedPerson><name>{2}</name></assignedPerson> <representedOrganization><name>{3}</name></representedOrganization></assignedEntity></performer>",OrderExec);
            // The leading closing tags end the execution-status observation before the
            // application-number relationship starts.
            str.AppendFormat(@"</observation> </entryRelationship> <entryRelationship typeCode=""COMP""> <observation classCode=""OBS"" moodCode=""EVN""> <code code=""DE01.00.008.00"" displayName=""电子申请单编号"" codeSystem=""2.16.156.10011.2.2.1"" codeSystemName=""卫生信息数据元目录""/> <value xsi:type=""ST"">{0}</value> </observation> </entryRelationship>",InspAppId);
            str.AppendFormat(@"<entryRelationship typeCode=""COMP""> <observation classCode=""OBS"" moodCode=""EVN""> <code code=""DE08.50.056.00"" displayName=""处方药品组号"" codeSystem=""2.16.156.10011.2.2.1"" codeSystemName=""卫生信息数据元目录""/> <value xsi:type=""ST"">{0}</value> </observation> </entryRelationship>",DrugOrderId);
            // Closes the item-content observation opened before BeginTime, then the organizer,
            // section and document root; the earlier appends must keep this nesting balanced.
            str.Append(@"</observation> </component> </organizer> </entry> </section> </component> </structuredBody> </component> </ClinicalDocument>");
            return str.ToString();
        }

        /// <summary>
        /// 枚举类型共享
        /// </summary>
        public struct P_Code
        {
            /// <summary>
            /// Each member maps to one attribute: code to code, name to displayName, syscode to
            /// codeSystem and sysname to codeSystemName. Because the struct is held in public
            /// fields, members can be assigned in place, as in doc.Sex.code, which a property would
            /// not allow.
            /// </summary>
            public string code;
            public string name;
            public string syscode;
            public string sysname;
        }
    }
}
