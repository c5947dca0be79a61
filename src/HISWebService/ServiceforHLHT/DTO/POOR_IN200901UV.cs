/*
 * Renders one medication order request as a POOR_IN200901UV interaction XML string in the
 * urn:hl7-org:v3 namespace. Callers set the message header, order, dosage, drug, signer, verifier,
 * patient and location properties plus the HealthRecordss list, then call ToString, which appends
 * fixed markup and values in element order to a single StringBuilder. The nested P_Code struct
 * holds a coded value with its display name and code system, and HealthRecords holds one pair of
 * patient record identifiers. Nothing is generated internally: the message id and creation time
 * come from the caller.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;

namespace HISWebService.ServiceforHLHT.DTO
{
    /// <summary>
    /// 用药请求模版
    /// </summary>
    public class POOR_IN200901UV
    {
        public POOR_IN200901UV()
        { }
        /// <summary>
        /// 消息ID
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 消息创建时间
        /// </summary>
        public string CreationTime { get; set; }
        /// <summary>
        /// 医嘱号
        /// </summary>
        public string OrderId { get; set; }

        /// <summary>
        /// 医嘱文本
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// 医嘱起始时间
        /// </summary>
        public string BeginDateTime { get; set; }

        /// <summary>
        /// 医嘱结束时间
        /// </summary>
        public string EndDateTime { get; set; }

        /// <summary>
        /// 给药循环周期时间点数值
        /// </summary>
        public string DateValue { get; set; }

        /// <summary>
        /// 给药循环周期
        /// </summary>
        public string DateValueUnit { get; set; }
        /// <summary>
        /// 用药使用枚举值
        /// </summary>
        public P_Code MedicationUse;

        /// <summary>
        /// 药剂量
        /// </summary>
        public string MedicationDose { get; set; }

        /// <summary>
        /// 药剂量单位
        /// </summary>
        public string MedicationDoseUnit { get; set; }

        /// <summary>
        /// 药物剂量上限阈值
        /// </summary>
        public string Numerator { get; set; }

        /// <summary>
        /// 药物剂量上限阈值单位
        /// </summary>
        public string NumeratorUnit { get; set; }

        /// <summary>
        /// 药物剂量下限阈值
        /// </summary>
        public string Denominator { get; set; }

        /// <summary>
        /// 药物剂量下限阈值单位
        /// </summary>
        public string DenominatorUnit { get; set; }

        /// <summary>
        /// 给药途径、频率枚举值
        /// </summary>
        public P_Code Dosage;
        /// <summary>
        /// 药品名称
        /// </summary>
        public string DrugName { get; set; }

        /// <summary>
        /// 药品规格
        /// </summary>
        public string DrugSpec { get; set; }

        /// <summary>
        /// 药品规格单位
        /// </summary>
        public string DrugSpecUnit { get; set; }

        /// <summary>
        /// 签名时间
        /// </summary>
        public string InsertTime { get; set; }

        /// <summary>
        /// 签名医师姓名
        /// </summary>
        public string OrderDocName { get; set; }

        /// <summary>
        /// 医嘱开立医生ID
        /// </summary>
        public string OrderDocId { get; set; }
        /// <summary>
        /// 医嘱开立医生所在科室ID
        /// </summary>
        public string OrderDeptId { get; set; }

        /// <summary>
        /// 医嘱开立医生所在科室名称
        /// </summary>
        public string OrderDeptName { get; set; }

        /// <summary>
        /// 审核药师医嘱审核时间
        /// </summary>
        public string CheckTime { get; set; }

        /// <summary>
        /// 处方医师核对医嘱姓名
        /// </summary>
        public string CheckOperatorName { get; set; }
        /// <summary>
        ///处方医师核对医嘱ID
        /// </summary>
        public string CheckOperatorId { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Memo { get; set; }

        /// <summary>
        ///患者住院登记信息
        /// </summary>
        public string RegisterCode { get; set; }

        /// <summary>
        /// 患者院内唯一
        /// </summary>
        public string PatInHosCode { get; set; }

        /// <summary>
        /// 电子通讯地址：患者住院电话
        /// </summary>
        public string Telecom { get; set; }

        /// <summary>
        /// 患者身份证号码
        /// </summary>
        public string IdCard { get; set; }

        /// <summary>
        ///患者性别
        /// </summary>
        public P_Code Sex;

        /// <summary>
        ///患者姓名
        /// </summary>
        public string PatName { get; set; }

        /// <summary>
        /// 患者生日时间
        /// </summary>
        public string BirthTime { get; set; }
         
        /// <summary>
        ///患者健康档案编号
        /// </summary>
        public List<HealthRecords> HealthRecordss { get; set; }

        /// <summary>
        /// One pair of patient identifiers written as an asOtherIDs element; HealthRecordsId fills
        /// the first id and HealthRecordsCode the second.
        /// </summary>
        public struct HealthRecords
        {
            public string HealthRecordsId;
            public string HealthRecordsCode;
        }

        /// <summary>
        /// 床位码
        /// </summary>
        public string BedId { get; set; }

        /// <summary>
        /// 床位名称
        /// </summary>
        public string BedName { get; set; }

        /// <summary>
        /// 病房编号
        /// </summary>
        public string BedRoomId { get; set; }

        /// <summary>
        /// 病房名称
        /// </summary>
        public string BedRoomName { get; set; }

        /// <summary>
        /// 科室编码
        /// </summary>
        public string DeptId { get; set; }

        /// <summary>
        /// 科室名称
        /// </summary>
        public string DeptName { get; set; }

        /// <summary>
        /// 病区编码
        /// </summary>
        public string WardId { get; set; }

        /// <summary>
        /// 病区名称
        /// </summary>
        public string WardName { get; set; }

        /// <summary>
        /// 医嘱接收机构编码
        /// </summary>
        public string ReceiverId { get; set; }

        /// <summary>
        /// 医嘱发送机构编码
        /// </summary>
        public string SenderId { get; set; }

        /// <summary>
        /// 枚举类型共享
        /// </summary>
        public struct P_Code
        {
            /// <summary>
            /// This is a separate type from POCD_MT000040.P_Code despite identical members, so
            /// values cannot be assigned across the two classes without copying fields. code and
            /// name are always written, while syscode and sysname are written for MedicationUse,
            /// Dosage and Sex but not for OrderType.
            /// </summary>
            public string code;
            public string name;
            public string syscode;
            public string sysname;
        }
        /// <summary>
        /// 医嘱类型定义值
        /// </summary>
        public P_Code OrderType;

        /// <summary>
        /// Builds the message in one pass with positional AppendFormat calls. ReceiverId, SenderId,
        /// Text, DrugName, OrderDocName, OrderDeptName, CheckOperatorName, Memo, Telecom and
        /// PatName go through SecurityElement.Escape, which replaces &lt;, &gt;, &amp;, quotes and
        /// apostrophes with entities. Other ids, times, codes, quantities and location names are
        /// inserted as given, and null values become empty text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            str.Append(@"<POOR_IN200901UV xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" ITSVersion=""XML_1.0"" xsi:schemaLocation=""urn:hl7-org:v3 ../multicacheschemas/POOR_IN200901UV.xsd"" xmlns=""urn:hl7-org:v3""> ");
            // Id fills both the root and the extension of the message id, so the same string
            // appears twice.
            str.AppendFormat(@"<id root=""{0}"" extension=""{0}"" />",Id);
            // CreationTime is inserted exactly as supplied; no formatting or clock is applied
            // here.
            str.AppendFormat(@"<creationTime value=""{0}""/>",CreationTime);
            // ReceiverId and SenderId are escaped before becoming the device id extensions of
            // receiver and sender; the interaction, processing and acceptAckCode values are fixed.
            str.AppendFormat(@"<interactionId root=""2.16.840.1.113883.1.6"" extension=""POOR_IN200901UV""/> <processingCode code=""P""/> <processingModeCode code=""I""/> <acceptAckCode code=""AL""/> <receiver typeCode=""RCV""> <telecom/> <device classCode=""DEV"" determinerCode=""INSTANCE""> <id root=""1.2.840.114350.1.13.999.567"" extension=""{0}"" /> </device> </receiver> <sender typeCode=""SND""> <telecom/> <device classCode=""DEV"" determinerCode=""INSTANCE""> <id root=""1.2.840.114350.1.13.999.234"" extension=""{1}""/> </device> </sender>", SecurityElement.Escape(ReceiverId), SecurityElement.Escape(SenderId));
            str.Append(@"<controlActProcess classCode=""CACT"" moodCode=""EVN""> <code code=""POOR_TE200901UV"" codeSystem=""2.16.840.1.113883.1.6""/> <subject typeCode=""SUBJ""> <substanceAdministrationRequest classCode=""SBADM"" moodCode=""RQO"">");
            // OrderId becomes the order id extension, and the statusCode that follows always marks
            // the request active.
            str.AppendFormat(@"<id root=""2.16.156.10011.1.28"" extension=""{0}""/>",OrderId);
            // Only OrderType.code and OrderType.name are used. The code system is fixed in the
            // markup, so OrderType.syscode and sysname have no effect.
            str.AppendFormat(@"<code code=""{0}"" displayName=""{1}"" codeSystem=""2.16.156.10011.2.3.1.268""/>",OrderType.code,OrderType.name);
            str.AppendFormat(@"<text>{0}</text>",SecurityElement.Escape(Text));
            str.Append(@"<statusCode code=""active""/>");
            // Two effectiveTime elements follow: an interval from BeginDateTime to EndDateTime,
            // then a periodic one whose period is DateValue with unit DateValueUnit.
            str.AppendFormat(@"<effectiveTime xsi:type=""IVL_TS""> <low value=""{0}""/> <high value=""{1}""/> </effectiveTime>",BeginDateTime,EndDateTime);
            str.AppendFormat(@"<effectiveTime xsi:type=""PIVL_TS"" operator=""A""> <period value=""{0}"" unit=""{1}""/> </effectiveTime> ",DateValue,DateValueUnit);
            // MedicationUse is written as the route code with all four P_Code members.
            str.AppendFormat(@"<routeCode code=""{0}"" displayName=""{1}"" codeSystem=""{2}"" codeSystemName=""{3}""/>",MedicationUse.code,MedicationUse.name,MedicationUse.syscode,MedicationUse.sysname);
            str.AppendFormat(@"<doseQuantity value=""{0}"" unit=""{1}""/>",MedicationDose,MedicationDoseUnit);
            // Argument order is unit first: {0} NumeratorUnit, {1} Numerator, {2} DenominatorUnit,
            // {3} Denominator, matching the unit-before-value attribute order in the markup.
            str.AppendFormat(@"<doseCheckQuantity xsi:type=""RTO_QTY_QTY""> <numerator xsi:type=""PQ"" unit=""{0}"" value=""{1}""/> <denominator xsi:type=""PQ"" unit=""{2}"" value=""{3}""/> </doseCheckQuantity>",NumeratorUnit,Numerator,DenominatorUnit,Denominator);
            // Dosage fills administrationUnitCode with all four P_Code members.
            str.AppendFormat(@"<administrationUnitCode code=""{0}"" displayName=""{1}"" codeSystem=""{2}"" codeSystemName=""{3}""/>",Dosage.code,Dosage.name,Dosage.syscode,Dosage.sysname);
            str.Append(@"<consumable2 typeCode=""CSM"" contextControlCode=""ON""> <medication1 classCode=""ADMM""> <administerableMedicine classCode=""MMAT"" determinerCode=""KIND"">");
            str.AppendFormat(@"<name>{0}</name>",SecurityElement.Escape(DrugName));
            // DrugSpecUnit and DrugSpec become the container's capacity quantity, again unit
            // first.
            str.AppendFormat(@"<asContent classCode=""CONT""> <containerPackagedMedicine classCode=""HOLD"" determinerCode=""KIND""> <capacityQuantity unit=""{0}"" value=""{1}""/> </containerPackagedMedicine> </asContent>",DrugSpecUnit,DrugSpec);
            str.Append(@"</administerableMedicine> </medication1> </consumable2> <author typeCode=""AUT"" contextControlCode=""OP"">");
            // The author block is the ordering doctor: InsertTime is the signing time, and
            // OrderDocName is written both as signatureText and as the person name.
            str.AppendFormat(@"<time value=""{0}""/> <signatureCode code=""S""/>",InsertTime);
            str.AppendFormat(@"<signatureText>{0}</signatureText>",SecurityElement.Escape(OrderDocName));
            str.Append(@"<assignedEntity classCode=""ASSIGNED"">");
            str.AppendFormat(@"<id root=""2.16.156.10011.1.4"" extension=""{0}""/>",OrderDocId);
            str.AppendFormat(@"<assignedPerson classCode=""PSN"" determinerCode=""INSTANCE""> <name>{0}</name> </assignedPerson>",SecurityElement.Escape(OrderDocName));
            str.AppendFormat(@"<representedOrganization classCode=""ORG"" determinerCode=""INSTANCE""> <id root=""2.16.156.10011.1.26"" extension=""{0}""/> <name>{1}</name> </representedOrganization>",OrderDeptId,SecurityElement.Escape(OrderDeptName));
            // The verifier block mirrors the author with CheckTime, CheckOperatorName (written
            // twice) and CheckOperatorId, but has no represented organization.
            str.Append(@"</assignedEntity> </author> <verifier typeCode=""VRF"" contextControlCode=""OP"">");
            str.AppendFormat(@"<time value=""{0}""/> <signatureCode code=""S""/> ",CheckTime);
            str.AppendFormat(@"<signatureText>{0}</signatureText> <assignedEntity classCode=""ASSIGNED"">",SecurityElement.Escape(CheckOperatorName));
            str.AppendFormat(@"<id root=""2.16.156.10011.1.4"" extension=""{0}""/><assignedPerson classCode=""PSN"" determinerCode=""INSTANCE"">",CheckOperatorId);
            str.AppendFormat(@"<name>{0}</name> </assignedPerson> </assignedEntity> </verifier>",SecurityElement.Escape(CheckOperatorName));
            str.Append(@"<subjectOf6 typeCode=""SUBJ"" contextConductionInd=""false""> <seperatableInd value=""false""/> <annotation>");
            // Memo becomes the annotation text with a fixed completed status. The annotation's
            // author reuses OrderDocId, OrderDocName and the ordering department, so there are no
            // separate memo-author properties.
            str.AppendFormat(@"<text>{0}</text> <statusCode code=""completed""/> <author>",SecurityElement.Escape(Memo));
            str.Append(@"<assignedEntity classCode=""ASSIGNED"">");
            str.AppendFormat(@"<id root=""2.16.156.10011.1.4"" extension=""{0}""/> <assignedPerson classCode=""PSN"" determinerCode=""INSTANCE""> ",OrderDocId);
            str.AppendFormat(@"<name>{0}</name> </assignedPerson> <representedOrganization classCode=""ORG"" determinerCode=""INSTANCE"">",SecurityElement.Escape(OrderDocName));
            str.AppendFormat(@"<id root=""2.16.156.10011.1.26"" extension=""{0}""/> <name>{1}</name>",OrderDeptId,SecurityElement.Escape(OrderDeptName));
            str.Append(@"</representedOrganization> </assignedEntity> </author> </annotation> </subjectOf6> <componentOf1 contextConductionInd=""false""> <encounter classCode=""ENC"" moodCode=""EVN"">");
            str.Append(@"<id/> <statusCode code=""active""/> <subject typeCode=""SBJ""> <patient classCode=""PAT"">");
            // RegisterCode and PatInHosCode are written as two patient ids under different roots;
            // Telecom is escaped and written as element text rather than as an attribute.
            str.AppendFormat(@"<id root=""2.16.156.10011.1.10"" extension=""{0}""/> <id root=""2.16.156.10011.1.12"" extension=""{1}""/><telecom>{2}</telecom>",RegisterCode,PatInHosCode,SecurityElement.Escape(Telecom));
            str.Append(@"<statusCode code=""active""/> <patientPerson classCode=""PSN"" determinerCode=""INSTANCE"">");
            str.AppendFormat(@"<id root=""2.16.156.10011.1.3"" extension=""{0}""/> <name use=""L"">{1}</name>",IdCard,SecurityElement.Escape(PatName));
            // Arguments are reordered to fit the markup: Sex.code, Sex.syscode, Sex.name and
            // Sex.sysname go to code, codeSystem, displayName and codeSystemName. BirthTime is
            // inserted unformatted.
            str.AppendFormat(@"<administrativeGenderCode code=""{0}"" codeSystem=""{1}"" displayName=""{2}"" codeSystemName=""{3}""/> <birthTime value=""{4}""/> ",Sex.code,Sex.syscode,Sex.name,Sex.sysname ,BirthTime);
            // Writes one asOtherIDs element per list entry, in list order and including
            // duplicates, and an empty list writes none. A null HealthRecordss throws
            // NullReferenceException here after part of the output is built, so callers must
            // assign at least an empty list.
            foreach (HealthRecords hrr in HealthRecordss)
            {
                str.AppendFormat(@"<asOtherIDs classCode=""ROL""> <id root=""2.16.156.10011.1.2"" extension=""{0}""/> <id root=""2.16.156.10011.1.19"" extension=""{1}""/> </asOtherIDs>",hrr.HealthRecordsId,hrr.HealthRecordsCode);
            }
            str.Append(@"</patientPerson> </patient> </subject> <location typeCode=""LOC""> <time/> <serviceDeliveryLocation classCode=""SDLOC""> <location classCode=""PLC"" determinerCode=""INSTANCE"">");
            // The bed is the located entity and the room its enclosing location through
            // asLocatedEntityPartOf; BedName and BedRoomName are not escaped.
            str.AppendFormat(@"<id root=""2.16.156.10011.1.22"" extension=""{0}""/> <name>{1}</name> <asLocatedEntityPartOf classCode=""LOCE""> <location classCode=""PLC"" determinerCode=""INSTANCE""><id root=""2.16.156.10011.1.21"" extension=""{2}""/> <name>{3}</name> </location> </asLocatedEntityPartOf>",BedId,BedName,BedRoomId,BedRoomName);
            str.Append(@"</location> <serviceProviderOrganization classCode=""ORG"" determinerCode=""INSTANCE"">");
            // The department is the service provider organization and the ward its whole
            // organization. This makes the department part of the ward, whereas POCD_MT000040
            // makes the ward part of the department.
            str.AppendFormat(@" <id root=""2.16.156.10011.1.26"" extension=""{0}""/> <name>{1}</name> <asOrganizationPartOf classCode=""PART""> <wholeOrganization classCode=""ORG"" determinerCode=""INSTANCE""> <id root=""2.16.156.10011.1.27"" extension=""{2}""/> <name>{3}</name> </wholeOrganization> </asOrganizationPartOf>",DeptId,DeptName ,WardId,WardName);
            // Closes the location, encounter, request, subject, control act and root elements, and
            // must stay in step with the opening appends above.
            str.Append(@"</serviceProviderOrganization> </serviceDeliveryLocation> </location> </encounter> </componentOf1> </substanceAdministrationRequest> </subject> </controlActProcess> </POOR_IN200901UV>");
            return str.ToString();
        }
    }
}
