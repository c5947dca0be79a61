/*
 * Holds one western-medicine prescription and renders it through ToString as an HL7 CDA XML
 * string, appending fragments to a StringBuilder in document order. Opening and closing tags are
 * split across calls, so the fragments must keep their order for the output to be well formed.
 * Names, diagnosis values, units, frequency and memo pass through SecurityElement.Escape, while
 * ids, times, numbers and PCode members are inserted as given, and null strings become empty text.
 * Compared with the herbal document, the body holds only a western diagnosis, the memo sits inside
 * the medication section, and the audit pharmacist is the legal authenticator.
 */
using System.Linq;
using System.Text;
using System.Security;

namespace HISWebService.ServiceforHLHT.DTO
{
    /// <summary>
    /// Sex, MedicationUse and DosageForm are public PCode fields. ToString maps their code, name,
    /// syscode and sysname to the code, displayName, codeSystem and codeSystemName attributes.
    /// </summary>
    public class ClinicalDocumentW
    {
        public string Id { get; set; }//西药处方CDA唯一标识符                   
        public string CreateTime { get; set; }//CDA创建时间
        public string RegisterId { get; set; }//就诊号
        public string IdCardNo { get; set; }
        public string OutPatName { get; set; }
        public string PresCode { get; set; }//处方号
        public PCode Sex;
        public string Age { get; set; }
        public string DeptName { get; set; } //科室名称
        public string HospId { get; set; }
        public string HospName { get; set; }
        public string PresCreateTime { get; set; }
        public string PresDocId { get; set; }
        public string PresDocName { get; set; }
        public string PresAuditDocId { get; set; }
        public string PresAuidtDocName { get; set; }
        public string PresDeployDocId { get; set; }
        public string PresDeployDocName { get; set; }
        public string PresCheckDocId { get; set; }
        public string PresCheckDocName { get; set; }
        public string PresSendDocId { get; set; }
        public string PresSendDocName { get; set; }
        public string WestDiagnosisCode { get; set; }
        public string WestDiagnosisName { get; set; }
        public PCode MedicationUse;//药物使用途径
        public string Dosage { get; set; }
        public string DosageUnit { get; set; }
        /// <summary>
        /// Escaped and written as the unit attribute of rateQuantity. No rate value is emitted, so
        /// the whole frequency text ends up in that unit.
        /// </summary>
        public string Frequency { get; set; }
        public PCode DosageForm;//剂型
        public string DrugName { get; set; }
        public string DrugSpec { get; set; }
        /// <summary>
        /// Written as a PQ value with no unit attribute, unlike Dosage, which is paired with
        /// DosageUnit.
        /// </summary>
        public string DrugSumDosage { get; set; }
        public string PresDay { get; set; }
        public string PresGroupId { get; set; }
        public string Memo { get; set; }
        /// <summary>
        /// AppendFormat formats this with the current culture; a decimal keeps its scale, so 8.50m
        /// is written as 8.50 where the separator is a period.
        /// </summary>
        public decimal PresPrice { get; set; }
        /// <summary>
        /// There is no signing time field, so every authenticator block, including the legal one,
        /// carries an empty time element.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Opens the root element, which stays open until the last call, and emits the fixed
            // realm, type and template identifiers for this document kind.
            sb.Append("<ClinicalDocument xmlns=\"urn:hl7-org:v3\" xmlns:mif=\"urn:hl7-org:v3/mif\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"urn:hl7-org:v3 ..\\sdschemas\\SDA.xsd\">  <realmCode code=\"CN\"/> <typeId root=\"2.16.840.1.113883.1.3\" extension=\"POCD_MT000040\"/> <templateId  root=\"2.16.156.10011.2.1.1.24\"/> ");
            // Id is inserted raw into the extension attribute, so it must not contain quotes,
            // ampersands or angle brackets.
            sb.AppendFormat("<id root=\"2.16.156.10011.1.1\" extension=\"{0}\"/><code code=\"C0004\" codeSystem=\"2.16.156.10011.2.4\" codeSystemName=\"卫生信息共享文档规范编码体系\"></code>", Id);
            sb.AppendFormat("<title>西药处方</title><effectiveTime value=\"{0}\"/>", CreateTime);
            sb.Append(
                "<confidentialityCode code=\"N\" codeSystem=\"2.16.840.1.113883.5.25\" codeSystemName=\"Confidentiality\" displayName=\"正常访问保密级别\"/><languageCode code=\"zh-CN\"/><setId/><versionNumber/> ");
            sb.Append(
                "\t<recordTarget typeCode=\"RCT\" contextControlCode=\"OP\"> <patientRole classCode=\"PAT\"> ");
            sb.AppendFormat("<id root=\"2.16.156.10011.1.11\" extension=\"{0}\"/>", RegisterId);
            // Eight arguments fill the patient identity in one call: {0} is PresCode as a
            // patientRole id, {1} IdCardNo, {2} the escaped name, {3} to {6} Sex's code, name,
            // syscode and sysname, and {7} Age in years. patientRole stays open for the next call.
            sb.AppendFormat("<id root=\"2.16.156.10011.1.20\" extension=\"{0}\"/> <patient classCode=\"PSN\" determinerCode=\"INSTANCE\"> <id root=\"2.16.156.10011.1.3\" extension=\"{1}\"/> <name>{2}</name> <administrativeGenderCode code=\"{3}\" displayName=\"{4}\" codeSystem=\"{5}\" codeSystemName=\"{6}\"/> <age unit=\"岁\" value=\"{7}\"></age> </patient> ", PresCode, IdCardNo, SecurityElement.Escape(OutPatName), Sex.code, Sex.name, Sex.syscode, Sex.sysname, Age);
            // Closes providerOrganization, patientRole and recordTarget in the same fragment that
            // names the department and the hospital.
            sb.AppendFormat(
                @"<providerOrganization> <id root=""2.16.156.10011.1.26""/> <name>{0}</name> <asOrganizationPartOf> <wholeOrganization> <id root=""2.16.156.10011.1.5"" extension=""{1}""/> <name>{2}</name> </wholeOrganization> </asOrganizationPartOf> </providerOrganization></patientRole></recordTarget>",
                SecurityElement.Escape(DeptName),HospId ,SecurityElement.Escape(HospName));
            sb.AppendFormat(@"<author typeCode=""AUT"" contextControlCode=""OP""> <time value=""{0}""/> <assignedAuthor classCode=""ASSIGNED""> <id root=""2.16.156.10011.1.7"" extension=""{1}""/> <assignedPerson> <name>{2}</name> </assignedPerson> </assignedAuthor> </author> ",

                    PresCreateTime, PresDocId, SecurityElement.Escape(PresDocName));
            sb.AppendFormat(
                "\t<custodian typeCode=\"CST\"> <assignedCustodian classCode=\"ASSIGNED\"> <representedCustodianOrganization classCode=\"ORG\" determinerCode=\"INSTANCE\"> <id root=\"2.16.156.10011.1.5\" extension=\"{0}\"/> <name>{1}</name> </representedCustodianOrganization> </assignedCustodian> </custodian> ",
                HospId,SecurityElement.Escape(HospName));
            // The audit pharmacist is the legal authenticator here, so PresAuditDocId and
            // PresAuidtDocName appear only in this block.
            sb.AppendFormat("<legalAuthenticator> <time/> <signatureCode/> <assignedEntity> <id root=\"2.16.156.10011.1.4\" extension=\"{0}\"/> <code displayName=\"处方审核药剂师\"></code> <assignedPerson classCode=\"PSN\" determinerCode=\"INSTANCE\"> <name>{1}</name> </assignedPerson> </assignedEntity> </legalAuthenticator> ",
                PresAuditDocId , SecurityElement.Escape(PresAuidtDocName));
            // The deploy, check and send pharmacists follow as authenticators in this fixed order,
            // each with empty time and signatureCode.
            sb.AppendFormat("\t<authenticator> <time/> <signatureCode/> <assignedEntity> <id root=\"2.16.156.10011.1.4\" extension=\"{0}\"/> <code displayName=\"处方调配药剂师\"></code>  <assignedPerson classCode=\"PSN\" determinerCode=\"INSTANCE\"> <name>{1}</name> </assignedPerson> </assignedEntity> </authenticator> ", PresDeployDocId, SecurityElement.Escape(PresDeployDocName));
            sb.AppendFormat("\t<authenticator> <time/> <signatureCode/> <assignedEntity> <id root=\"2.16.156.10011.1.4\" extension=\"{0}\"/> <code displayName=\"处方核对药剂师\"></code>  <assignedPerson classCode=\"PSN\" determinerCode=\"INSTANCE\"> <name>{1}</name> </assignedPerson> </assignedEntity> </authenticator> ", PresCheckDocId, SecurityElement.Escape(PresCheckDocName));
            sb.AppendFormat("\t<authenticator> <time/> <signatureCode/> <assignedEntity> <id root=\"2.16.156.10011.1.4\" extension=\"{0}\"/> <code displayName=\"处方发药药剂师\"></code>  <assignedPerson classCode=\"PSN\" determinerCode=\"INSTANCE\"> <name>{1}</name> </assignedPerson> </assignedEntity> </authenticator> ", PresSendDocId, SecurityElement.Escape(PresSendDocName));
            // The two literals are concatenated into one string. The component and structuredBody
            // opened here are closed only by the final call.
            sb.Append("\t<relatedDocument typeCode=\"RPLC\"> <parentDocument> <id/> <setId/> <versionNumber/> </parentDocument> </relatedDocument>"
                    +
                    "\t<component> <structuredBody> ");
            // {0} appears twice, as the displayName of both the element code and the value, and
            // {1} is the escaped code. The section holds exactly one diagnosis entry.
            sb.AppendFormat(
                "<component> <section> <code code=\"29548-5\" displayName=\"Diagnosis\" codeSystem=\"2.16.840.1.113883.6.1\" codeSystemName=\"LOINC\"/> <text/> <entry> <observation classCode=\"OBS\" moodCode=\"EVN\"> <code code=\"DE05.01.024.00\" displayName=\"{0}\" codeSystem=\"2.16.156.10011.2.2.1\" codeSystemName=\"卫生信息数据元目录\"/> <value xsi:type=\"CD\" code=\"{1}\" displayName=\"{0}\" codeSystem=\"2.16.156.10011.2.3.3.11\" codeSystemName=\"ICD-10\"></value> </observation> </entry> </section> </component>",
                SecurityElement.Escape(WestDiagnosisName), SecurityElement.Escape(WestDiagnosisCode));
            // Opens the medication section, which stays open through the drug, valid-days, group
            // and memo entries.
            sb.Append(
                "<component> <section> <code code=\"10160-0\" codeSystem=\"2.16.840.1.113883.6.1\" displayName=\"HISTORY OF MEDICATION USE\" codeSystemName=\"LOINC\"/> <text/> ");
            sb.AppendFormat("<entry> <substanceAdministration classCode=\"SBADM\" moodCode=\"EVN\"> <text/> <routeCode code=\"{0}\" displayName=\"{1}\" codeSystem=\"{2}\" codeSystemName=\"{3}\"/> ", MedicationUse.code,MedicationUse.name,MedicationUse.syscode,MedicationUse.sysname);
            // Dosage goes in raw, while DosageUnit and Frequency are escaped before filling the
            // unit attributes.
            sb.AppendFormat("<doseQuantity value=\"{0}\" unit=\"{1}\"/> <rateQuantity  unit=\"{2}\"/> ",
                Dosage,SecurityElement.Escape(DosageUnit),SecurityElement.Escape(Frequency));
            sb.AppendFormat(@"<administrationUnitCode code=""{0}"" displayName=""{1}"" codeSystem=""{2}""  codeSystemName=""{3}""></administrationUnitCode>",DosageForm.code,DosageForm.name,DosageForm.syscode,DosageForm.sysname);
            sb.AppendFormat(@"<consumable> <manufacturedProduct> <manufacturedLabeledDrug> <code/> <name>{0}</name> </manufacturedLabeledDrug> </manufacturedProduct> </consumable> ",
                SecurityElement.Escape(DrugName));
            sb.AppendFormat(@"<entryRelationship typeCode=""COMP""> <observation classCode=""OBS"" moodCode=""EVN""> <code code=""DE08.50.043.00"" codeSystem=""2.16.156.10011.2.2.1"" codeSystemName=""卫生信息数据元目录"" displayName=""药物规格""/> <value xsi:type=""ST"">{0}</value> </observation> </entryRelationship> ",
                SecurityElement.Escape(DrugSpec));
            // The total dosage is written without a unit.
            sb.AppendFormat("<entryRelationship typeCode=\"COMP\"> <observation classCode=\"OBS\" moodCode=\"EVN\"> <code code=\"DE06.00.135.00\" codeSystem=\"2.16.156.10011.2.2.1\" codeSystemName=\"卫生信息数据元目录\" displayName=\"药物使用总剂量\"/> <value xsi:type=\"PQ\" value=\"{0}\"></value> </observation> </entryRelationship> ",
                DrugSumDosage);
            // Closes substanceAdministration and its entry; the following entries are siblings
            // within the same section.
            sb.Append("</substanceAdministration> </entry> ");
            sb.AppendFormat("<entry> <observation classCode=\"OBS\" moodCode=\"EVN\"> <code code=\"DE06.00.294.00\" codeSystem=\"2.16.156.10011.2.2.1\" codeSystemName=\"卫生信息数据元目录\" displayName=\"处方有效天数\"/> <value xsi:type=\"PQ\" value=\"{0}\" unit=\"天\"></value> </observation> </entry> ",
               PresDay);
            sb.AppendFormat("<entry> <observation classCode=\"OBS\" moodCode=\"EVN\"> <code code=\"DE08.50.056.00\" codeSystem=\"2.16.156.10011.2.2.1\" codeSystemName=\"卫生信息数据元目录\" displayName=\"处方药品组号\"/> <value xsi:type=\"INT\" value=\"{0}\"></value> </observation> </entry> ",
               PresGroupId);
            // The memo is escaped and placed as the last entry of the medication section, not in a
            // separate section.
            sb.AppendFormat("<entry> <observation classCode=\"OBS\" moodCode=\"EVN\"> <code code=\"DE06.00.179.00\" codeSystem=\"2.16.156.10011.2.2.1\" codeSystemName=\"卫生信息数据元目录\" displayName=\"处方备注信息\"/> <value xsi:type=\"ST\">{0}</value> </observation> </entry> ",
               SecurityElement.Escape(Memo));   
            // Closes the medication section before the payment section begins.
            sb.Append("</section> </component> ");
            sb.Append("<component> <section> <code code=\"48768-6\" displayName=\"PAYMENT SOURCES\" codeSystem=\"2.16.840.1.113883.6.1\" codeSystemName=\"LOINC\"/> <text/> <entry> <observation classCode=\"OBS\" moodCode=\"EVN\"> <code code=\"DE07.00.004.00\" codeSystem=\"2.16.156.10011.2.2.1\" codeSystemName=\"卫生信息数据元目录\" displayName=\"处方药品金额\"/> ");
            // Closes the payment section, structuredBody, its component and the root in one call,
            // so this must remain the last append.
            sb.AppendFormat("<value xsi:type=\"MO\" value=\"{0}\" currency=\"元\"></value> </observation> </entry> </section> </component> </structuredBody> </component> </ClinicalDocument> ",
               PresPrice);
            
            return sb.ToString();
        }
    }
}
