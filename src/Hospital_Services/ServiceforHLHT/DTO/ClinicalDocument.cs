/*
 * Holds the values of one Chinese herbal medicine prescription. ToString renders them as a single
 * HL7 CDA XML string by appending fixed markup and formatted fragments to one StringBuilder,
 * strictly in document order. Many opening tags are closed by later calls, so the fragments form
 * well-formed XML only when all of them run in sequence. Names and free text pass through
 * SecurityElement.Escape, while ids, times, numbers and the members of the PCode fields are
 * inserted as given. Callers fill the properties and fields first, because nothing is validated or
 * defaulted here, and a null string simply becomes empty text in the output.
 */
using System.Linq;
using System.Text;

namespace HISWebService.ServiceforHLHT.DTO
{
    /// <summary>
    /// The PCode members are public fields, while the rest are auto-properties. ToString maps each
    /// PCode's code, name, syscode and sysname to the code, displayName, codeSystem and
    /// codeSystemName attributes respectively.
    /// </summary>
    public class ClinicalDocument
    {
     
        public string Id { get; set; }  //中药处方CDA唯一标识符
        public string PresCode { get; set; } //处方号               
        /// <summary>
        /// Fills administrativeGenderCode; its four members are read directly, without any check,
        /// when ToString runs.
        /// </summary>
        public PCode Sex;
        /// <summary>
        /// Copied verbatim into the document-level effectiveTime value attribute. No date format is
        /// imposed here, so the caller supplies the final text.
        /// </summary>
        public string CreateTime { get; set; }  //CDA创建时间
        public string RegisterId { get; set; } //就诊号
        public string IdCardNo { get; set; } 
        public string OutPatName { get; set; }                 
        /// <summary>
        /// Emitted as the age value with a fixed unit of years (岁), so it should hold a number of
        /// years only.
        /// </summary>
        public string Age { get; set; }
        public string DeptName { get; set; } //科室名称
        public string HospId { get; set; }
        public string HospName { get; set; }
        public string PresCreateTime { get; set; } 
        public string PresDocId { get; set; }
        public string PresDocName { get; set; }
        /// <summary>
        /// Used only as the legalAuthenticator time; the four pharmacist authenticator blocks get
        /// an empty time element instead.
        /// </summary>
        public string SignTime { get; set; }
        public string PresAuditDocId { get; set; } 
        /// <summary>
        /// Escaped and paired with PresAuditDocId in the first of the four authenticator blocks.
        /// </summary>
        public string PresAuidtDocName { get; set; } 
        public string PresDeployDocId { get; set; }
        public string PresDeployDocName { get; set; }
        public string PresCheckDocId { get; set; }
        public string PresCheckDocName { get; set; }
        public string PresSendDocId { get; set; } 
        public string PresSendDocName { get; set; }
        public PCode MedicationUse; //药物使用途径 
        public string Dosage { get; set; }
        /// <summary>
        /// Reused as the unit of both doseQuantity and the total-dosage observation, so Dosage and
        /// DrugSumDosage must be expressed in this one unit.
        /// </summary>
        public string DosageUnit { get; set; }
        public PCode DosageForm;//代码定义：剂型
        public string DrugName { get; set; }
        public string DrugSpec { get; set; }
        public string DrugSumDosage { get; set; }
        public string PresDay { get; set; }
        /// <summary>
        /// Written as the value of an INT-typed observation. The string is not parsed, so it should
        /// contain digits only.
        /// </summary>
        public string PresGroupId { get; set; }
        public PCode PresType; //代码定义：处方类别
        /// <summary>
        /// Escaped text of the herbal-slice observation, which also encloses the dose-count,
        /// decoction and usage relationships.
        /// </summary>
        public string RecipelTablet { get; set; } 
        public string RecipelTabletCount { get; set; }
        public string UsageMethod { get; set; }
        /// <summary>
        /// AppendFormat formats this with the current culture. A decimal keeps its scale, so 12.50m
        /// is written as 12.50 under a culture that uses a period separator.
        /// </summary>
        public decimal PresPrice { get; set; }
        public string Memo { get; set; }
        public string WestDiagnosisCode { get; set; }
        public string WestDiagnosisName { get; set; }
        public PCode CnDiagnosis; //代码定义：中医诊断
        public PCode TcmSyndrome; //代码定义：中医诊断证型


        /// <summary>
        /// Builds the whole document in one pass. The result is a single line of XML with spaces
        /// and tab characters between elements, and no XML declaration is prepended.
        /// </summary>
        public override string ToString()
        {

            StringBuilder sb = new StringBuilder();
            // Opens the root element, which stays open until the final Append. Its default
            // namespace places every later element in urn:hl7-org:v3.
            sb.Append(
                "<ClinicalDocument xmlns=\"urn:hl7-org:v3\" xmlns:mif=\"urn:hl7-org:v3/mif\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"urn:hl7-org:v3 ..\\sdschemas\\SDA.xsd\">");
            sb.Append(
                "<realmCode code=\"CN\"/> <typeId root=\"2.16.840.1.113883.1.3\" extension=\"POCD_MT000040\"/> <templateId root=\"2.16.156.10011.2.1.1.25\"/>");
            // Raw values such as this Id go straight into an attribute, so they must not contain
            // quotes, ampersands or angle brackets, or the XML breaks.
            sb.AppendFormat("<id root=\"2.16.156.10011.1.1\" extension=\"{0}\"/>"
                          , Id);
            sb.Append("\t<code code=\"C0005\" codeSystem=\"2.16.156.10011.2.4\" codeSystemName=\"卫生信息共享文档规范编码体系\"/> <title>中药处方</title> ");
            sb.AppendFormat("<effectiveTime value=\"{0}\"/> ", CreateTime);
            sb.Append(
                "\t<confidentialityCode code=\"N\" codeSystem=\"2.16.840.1.113883.5.25\" codeSystemName=\"Confidentiality\" displayName=\"正常访问保密级别\"/> <languageCode code=\"zh-CN\"/> <setId/> <versionNumber/> ");
            // Opens recordTarget and patientRole, which stay open through the patient and
            // providerOrganization fragments and are closed together after the hospital name.
            sb.Append("\t<recordTarget typeCode=\"RCT\" contextControlCode=\"OP\"><patientRole classCode=\"PAT\">");
            // RegisterId and PresCode both become id elements of patientRole, distinguished only
            // by their root values.
            sb.AppendFormat("<id root=\"2.16.156.10011.1.11\" extension=\"{0}\"/>"
                          , RegisterId);
            sb.AppendFormat(@"<id root=""2.16.156.10011.1.20"" extension=""{0}""/>", PresCode);
            sb.Append(
                @"<patient classCode=""PSN"" determinerCode=""INSTANCE"">");
            sb.AppendFormat(@"<id root=""2.16.156.10011.1.3"" extension=""{0}""/>", IdCardNo);
            // SecurityElement.Escape replaces & < > " and ' with entities; for example, A&B is
            // written as A&amp;B.
            sb.AppendFormat(@"<name>{0}</name>", System.Security.SecurityElement.Escape(OutPatName));
            sb.AppendFormat(@"<administrativeGenderCode code=""{0}"" codeSystem=""{1}"" codeSystemName=""{2}"" displayName=""{3}"" /> ",
                Sex.code, Sex.syscode, Sex.sysname, Sex.name);
            sb.AppendFormat("<age unit=\"岁\" value=\"{0}\"/>", Age);
            // Closes patient and opens providerOrganization. Its own name is the department, and
            // its parent organization, added next, is the hospital.
            sb.Append("</patient><providerOrganization> <id root=\"2.16.156.10011.1.26\"/> ");
            sb.AppendFormat(@"<name>{0}</name>", System.Security.SecurityElement.Escape(DeptName));
            sb.AppendFormat(
                @"<asOrganizationPartOf> <wholeOrganization> <id root=""2.16.156.10011.1.5"" extension=""{0}""/> <name>{1}</name> </wholeOrganization> </asOrganizationPartOf> ",
                 HospId , System.Security.SecurityElement.Escape(HospName));
            // Closes the provider organization, patientRole and recordTarget, then opens author,
            // which is completed by the next three calls.
            sb.Append("</providerOrganization>  </patientRole> </recordTarget> <author typeCode=\"AUT\" contextControlCode=\"OP\"> ");
            sb.AppendFormat("<time value=\"{0}\"/>",
                 PresCreateTime);
            sb.Append("<assignedAuthor classCode=\"ASSIGNED\">");
            sb.AppendFormat(
                "<id root=\"2.16.156.10011.1.7\" extension=\"{0}\"/>",  PresDocId);
            sb.AppendFormat("<assignedPerson> <name>{0}</name> </assignedPerson> ", System.Security.SecurityElement.Escape(PresDocName));
            // The custodian is the same hospital, so HospId and HospName appear here as well as
            // under providerOrganization.
            sb.Append("</assignedAuthor> </author>" +
                    "<custodian typeCode=\"CST\"> <assignedCustodian classCode=\"ASSIGNED\"> <representedCustodianOrganization classCode=\"ORG\" determinerCode=\"INSTANCE\"> ");
            sb.AppendFormat("<id root=\"2.16.156.10011.1.5\" extension=\"{0}\"/> <name>{1}</name> ", HospId,System.Security.SecurityElement.Escape(HospName));
            sb.Append(
                "</representedCustodianOrganization> </assignedCustodian> </custodian> <legalAuthenticator> ");

            // Opens the legalAuthenticator content with SignTime as its time and an empty
            // signatureCode.
            sb.AppendFormat("<time value=\"{0}\"/> <signatureCode/> ",
                SignTime);
            // The prescribing doctor is the legal authenticator, so PresDocId and PresDocName are
            // written a second time after the author block.
            sb.AppendFormat("<assignedEntity> <id root=\"2.16.156.10011.1.4\" extension=\"{0}\"/> <code displayName=\"处方开立医师\"></code> <assignedPerson classCode=\"PSN\" determinerCode=\"INSTANCE\"> <name>{1}</name> </assignedPerson> </assignedEntity> </legalAuthenticator> ",
              PresDocId, System.Security.SecurityElement.Escape(PresDocName));
            // Four authenticator blocks follow in fixed order: audit, deploy, check and send. Each
            // has an empty time and signatureCode and differs only in its displayName and id/name
            // pair.
            sb.AppendFormat("<authenticator> <time/> <signatureCode/> <assignedEntity> <id root=\"2.16.156.10011.1.4\" extension=\"{0}\"/> <code displayName=\"处方审核药剂师\"></code> <assignedPerson classCode=\"PSN\" determinerCode=\"INSTANCE\"> <name>{1}</name> </assignedPerson> </assignedEntity> </authenticator> ",
         PresAuditDocId, System.Security.SecurityElement.Escape(PresAuidtDocName));
            sb.AppendFormat("<authenticator> <time/> <signatureCode/> <assignedEntity> <id root=\"2.16.156.10011.1.4\" extension=\"{0}\"/> <code displayName=\"处方调配药剂师\"></code> <assignedPerson classCode=\"PSN\" determinerCode=\"INSTANCE\"> <name>{1}</name> </assignedPerson> </assignedEntity> </authenticator> ",
            PresDeployDocId, System.Security.SecurityElement.Escape(PresDeployDocName));
            sb.AppendFormat("<authenticator> <time/> <signatureCode/> <assignedEntity> <id root=\"2.16.156.10011.1.4\" extension=\"{0}\"/> <code displayName=\"处方核对药剂师\"></code> <assignedPerson classCode=\"PSN\" determinerCode=\"INSTANCE\"> <name>{1}</name> </assignedPerson> </assignedEntity> </authenticator> ",
            PresCheckDocId, System.Security.SecurityElement.Escape(PresCheckDocName));
            sb.AppendFormat("<authenticator> <time/> <signatureCode/> <assignedEntity> <id root=\"2.16.156.10011.1.4\" extension=\"{0}\"/> <code displayName=\"处方发药药剂师\"></code> <assignedPerson classCode=\"PSN\" determinerCode=\"INSTANCE\"> <name>{1}</name> </assignedPerson> </assignedEntity> </authenticator> ",
            PresSendDocId, System.Security.SecurityElement.Escape(PresSendDocName));



            // relatedDocument is always emitted with empty ids, whatever the input.
            sb.Append("<relatedDocument typeCode=\"RPLC\"><parentDocument><id/><setId/><versionNumber/></parentDocument></relatedDocument>");
            // Opens component and structuredBody, which only the final Append closes; every
            // section below sits inside them.
            sb.Append("\t<component> <structuredBody> ");
            // One call with ten arguments fills the Diagnosis section. {0} and {1} take the
            // western code and escaped name, {2} to {5} take CnDiagnosis's code, name, syscode and
            // sysname, and {6} to {9} take TcmSyndrome's the same way. Only WestDiagnosisName is
            // escaped. Reordering any argument shifts every later placeholder.
            sb.AppendFormat("<component> <section> <code code=\"29548-5\" displayName=\"Diagnosis\"  codeSystem=\"2.16.840.1.113883.6.1\" codeSystemName=\"LOINC\"/> <text/> <entry> <observation classCode=\"OBS\" moodCode=\"EVN\"> <code code=\"DE05.01.024.00\"  displayName=\"西医诊断编码\" codeSystem=\"2.16.156.10011.2.2.1\" codeSystemName=\"卫生信息数据元目录\"/> <value xsi:type=\"CD\" code=\"{0}\" codeSystem=\"2.16.156.10011.2.3.3.11\" codeSystemName=\"ICD-10\" displayName=\"{1}\" /> </observation> </entry>  <entry> <observation classCode=\"OBS\" moodCode=\"EVN\"> <code code=\"DE05.10.130.00\"  codeSystem=\"2.16.156.10011.2.2.1\" codeSystemName=\"卫生信息数据元目录\" displayName=\"中医诊断病名代码\"><qualifier><name displayName=\"中医诊断病名代码\"></name></qualifier></code> <value xsi:type=\"CD\" code=\"{2}\" codeSystem=\"{4}\" codeSystemName=\"{5}\" displayName=\"{3}\" /> </observation> </entry>  <entry> <observation classCode=\"OBS\" moodCode=\"EVN\"> <code code=\"DE05.10.130.00\"  codeSystem=\"2.16.156.10011.2.2.1\" codeSystemName=\"卫生信息数据元目录\" displayName=\"中医证候代码\"><qualifier><name displayName=\"中医证候代码\"></name></qualifier></code> <value xsi:type=\"CD\" code=\"{6}\" displayName=\"{7}\"  codeSystem=\"{8}\" codeSystemName=\"{9}\"/> </observation> </entry>  </section> </component>",
                WestDiagnosisCode, System.Security.SecurityElement.Escape(WestDiagnosisName), CnDiagnosis.code, CnDiagnosis.name, CnDiagnosis.syscode, CnDiagnosis.sysname, TcmSyndrome.code, TcmSyndrome.name, TcmSyndrome.syscode, TcmSyndrome.sysname);
           
            // Opens the medication section, its entry and substanceAdministration. The entry
            // closes at the start of the PresDay fragment, and the section closes only after the
            // prescription-type entry.
            sb.Append("<component> <section> <code code=\"10160-0\" displayName=\"HISTORY OF MEDICATION USE\" codeSystem=\"2.16.840.1.113883.6.1\" codeSystemName=\"LOINC\"/> <text/><entry> <substanceAdministration classCode=\"SBADM\" moodCode=\"EVN\"> <text/> ");
            sb.AppendFormat("<routeCode code=\"{0}\"  displayName=\"{1}\" codeSystem=\"{2}\" codeSystemName=\"{3}\"/> ", MedicationUse.code, MedicationUse.name, MedicationUse.syscode, MedicationUse.sysname);
            sb.AppendFormat("<doseQuantity value=\"{0}\" unit=\"{1}\"/>",Dosage, System.Security.SecurityElement.Escape(DosageUnit));
            // The rate unit is fixed to times per day (次/日), and rateQuantity carries no value in
            // this document.
            sb.Append("<rateQuantity  unit=\"次/日\"/>");
            sb.AppendFormat("<administrationUnitCode code=\"{0}\" displayName=\"{1}\" codeSystem=\"{2}\" codeSystemName=\"{3}\"/> ", DosageForm.code, DosageForm.name, DosageForm.syscode, DosageForm.sysname);
            sb.AppendFormat("<consumable> <manufacturedProduct> <manufacturedLabeledDrug> <code/> <name>{0}</name> </manufacturedLabeledDrug> </manufacturedProduct> </consumable> ",System.Security.SecurityElement.Escape(DrugName));
            sb.AppendFormat("<entryRelationship typeCode=\"COMP\"> <observation classCode=\"OBS\" moodCode=\"EVN\"> <code code=\"DE08.50.043.00\" displayName=\"药物规格\" codeSystem=\"2.16.156.10011.2.2.1\" codeSystemName=\"卫生信息数据元目录\"/> <value xsi:type=\"ST\">{0}</value> </observation> </entryRelationship> ",System.Security.SecurityElement.Escape(DrugSpec));
            // The total-dosage value is DrugSumDosage, with the escaped DosageUnit as its unit.
            sb.AppendFormat("<entryRelationship typeCode=\"COMP\"> <observation classCode=\"OBS\" moodCode=\"EVN\"> <code code=\"DE06.00.135.00\" displayName=\"药物使用总剂量\" codeSystem=\"2.16.156.10011.2.2.1\" codeSystemName=\"卫生信息数据元目录\"/> <value xsi:type=\"PQ\" value=\"{0}\" unit=\"{1}\"></value> </observation> </entryRelationship> ",DrugSumDosage, System.Security.SecurityElement.Escape(DosageUnit));
            // Starts by closing substanceAdministration and its entry, so it must stay right after
            // the drug's relationships. The remainder adds the valid-days observation with the
            // unit 天.
            sb.AppendFormat(
                "</substanceAdministration> </entry> <entry> <observation classCode=\"OBS\" moodCode=\"EVN\"> <code code=\"DE06.00.294.00\" displayName=\"处方有效天数\" codeSystem=\"2.16.156.10011.2.2.1\" codeSystemName=\"卫生信息数据元目录\"/><value xsi:type=\"PQ\" value=\"{0}\" unit=\"天\"></value></observation></entry>  ",PresDay);
            sb.AppendFormat(
                "<entry> <observation classCode=\"OBS\" moodCode=\"EVN\"> <code code=\"DE08.50.056.00\" displayName=\"处方药品组号\" codeSystem=\"2.16.156.10011.2.2.1\" codeSystemName=\"卫生信息数据元目录\"/> <value xsi:type=\"INT\" value=\"{0}\"></value> </observation> </entry> ",PresGroupId);
            // Opens an observation entry that is left open on purpose. The three entryRelationship
            // fragments after it nest inside it, and its closing tags come at the start of the
            // next plain Append.
            sb.AppendFormat("<entry> <observation classCode=\"OBS\" moodCode=\"EVN\"> <code code=\"DE08.50.049.00\" displayName=\"中药饮片处方\" codeSystem=\"2.16.156.10011.2.2.1\" codeSystemName=\"卫生信息数据元目录\"/> <value xsi:type=\"ST\">{0}</value> ",System.Security.SecurityElement.Escape(RecipelTablet));
            sb.AppendFormat("<entryRelationship typeCode=\"COMP\"> <observation classCode=\"OBS\" moodCode=\"EVN\" > <code code=\"DE08.50.050.00\" displayName=\"中药饮片剂数\" codeSystem=\"2.16.156.10011.2.2.1\" codeSystemName=\"卫生信息数据元目录\"/> <value  xsi:type=\"PQ\" value=\"{0}\" unit=\"剂\"/> </observation> </entryRelationship> ", RecipelTabletCount);
            // The decoction-method value is always written empty; no field feeds it.
            sb.Append("<entryRelationship typeCode=\"COMP\"> <observation classCode=\"OBS\" moodCode=\"EVN\"> <code code=\"DE08.50.047.00\" displayName=\"中药煎煮法\" codeSystem=\"2.16.156.10011.2.2.1\" codeSystemName=\"卫生信息数据元目录\" /> <value xsi:type=\"ST\"></value> </observation> </entryRelationship> ");
            sb.AppendFormat("<entryRelationship typeCode=\"COMP\"> <observation classCode=\"OBS\" moodCode=\"EVN\"> <code code=\"DE06.00.136.00\" displayName=\"中药用药法\" codeSystem=\"2.16.156.10011.2.2.1\" codeSystemName=\"卫生信息数据元目录\" /> <value xsi:type=\"ST\">{0}</value> </observation> </entryRelationship> ",System.Security.SecurityElement.Escape(UsageMethod));
            // Closes the herbal-slice observation and entry opened above, then opens the
            // prescription-type entry, whose value the next call supplies.
            sb.Append("</observation> </entry> <entry><observation classCode=\"OBS\" moodCode=\"EVN\"> <code code=\"DE08.50.032.00\" displayName=\"处方类别代码\" codeSystem=\"2.16.156.10011.2.2.1\" codeSystemName=\"卫生信息数据元目录\"/> ");
            sb.AppendFormat("<value xsi:type=\"CD\" code=\"{0}\" codeSystem=\"{2}\" codeSystemName=\"{3}\" displayName=\"{1}\"></value> ", PresType.code, PresType.name, PresType.syscode, PresType.sysname);
            // Closes the prescription-type entry and the medication section.
            sb.Append("</observation> </entry> </section> </component> ");
            // The payment section holds one observation with PresPrice as its amount and a fixed
            // currency of 元.
            sb.AppendFormat(
                "<component> <section> <code code=\"48768-6\" displayName=\"PAYMENT SOURCES\" codeSystem=\"2.16.840.1.113883.6.1\" codeSystemName=\"LOINC\"/> <text/> <entry> <observation classCode=\"OBS\" moodCode=\"EVN\"> <code code=\"DE07.00.004.00\" displayName=\"处方药品金额\" codeSystem=\"2.16.156.10011.2.2.1\" codeSystemName=\"卫生信息数据元目录\"/> <value xsi:type=\"MO\" value=\"{0}\" currency=\"元\"/> </observation> </entry> </section> </component> ",
                PresPrice);

            // In the treatment-plan section, Memo is escaped into the remark observation, and the
            // second observation is emitted with an empty value.
            sb.AppendFormat(
                "<component> <section> <code code=\"18776-5\" displayName=\"TREATMENT PLAN\" codeSystem=\"2.16.840.1.113883.6.1\" codeSystemName=\"LOINC\"/> <text/> <entry> <observation classCode=\"OBS\" moodCode=\"EVN\"> <code code=\"DE06.00.179.00\" displayName=\"处方备注信息\" codeSystem=\"2.16.156.10011.2.2.1\" codeSystemName=\"卫生信息数据元目录\"/> <value xsi:type=\"ST\">{0}</value> </observation> </entry> <entry> <observation classCode=\"OBS\" moodCode=\"EVN\"> <code code=\"DE06.00.300.00\" displayName=\"治则治法\" codeSystem=\"2.16.156.10011.2.2.1\" codeSystemName=\"卫生信息数据元目录\"/> <value xsi:type=\"ST\"></value> </observation> </entry> </section> </component> ",
                System.Security.SecurityElement.Escape(Memo));
            // Closes structuredBody, its component and the root element, so this must remain the
            // last append before returning.
            sb.Append("</structuredBody> </component> </ClinicalDocument> ");
            return sb.ToString();
        }
    }
}
