/*
 * Serializes an electronic-record submission into a ProvideAndRegisterDocumentSetRequest XML
 * string. The message holds the patient identifiers, the submitting organization, a registry
 * package describing the visit and its author, and the document itself. Callers set the properties
 * and then call ToString. ToString passes every text value except Content through
 * SecurityElement.Escape and writes them in a fixed order. HospAddress and Comments are arrays
 * that must be non-null, and HospAddress also needs at least six entries.
 */
using System;
using System.Linq;
using System.Security;
using System.Text;

namespace HISWebService.ServiceforHLHT.DTO
{
    /// <summary>
    /// 电子病历集提供和登记请求消息DTO
    /// </summary>
    public class ProvideAndRegisterDocumentSetRequest
    {
        /// <summary>
        /// 请求消息ID
        /// </summary>
        public String Id { get; set; }
        /// <summary>
        /// 医院ID
        /// </summary>
        public String SourcePatientID { get; set; }
        /// <summary>
        /// 医院门诊号
        /// </summary>
        public String SourcePatientName { get; set; }
        /// <summary>
        /// 就诊卡号
        /// </summary>
        public String HealthCardId { get; set; }
        /// <summary>
        /// 证件号码
        /// </summary>
        public String IdentityId { get; set; }
        /// <summary>
        /// 组织机构ID
        /// </summary>
        public String organization { get; set; }
        /// <summary>
        /// 机构名称
        /// </summary>
        public String HospName { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public String TelephoneNumber { get; set; }
        /// <summary>
        /// 邮箱地址
        /// </summary>
        public String HospEmailAddress { get; set; }
        /// <summary>
        /// 医院地址[国家 省 市 街道 门牌号 邮政编码]
        /// </summary>
        public String[] HospAddress { get; set; }
        /// <summary>
        /// 提交时间
        /// </summary>
        public String SubmissionTime { get; set; }
        /// <summary>
        /// 对注册包的评论数组
        /// </summary>
        public String[] Comments { get; set; }
        /// <summary>
        /// 首次创建时间
        /// </summary>
        public String CreateTime { get; set; }
        /// <summary>
        /// 提交文档存储库组织机构唯一标识
        /// </summary>
        public String ServerOrganization { get; set; }
        /// <summary>
        /// 就诊流水号
        /// </summary>
        public String EpisodeID { get; set; }
        /// <summary>
        /// 入院时间
        /// </summary>
        public String InTime { get; set; }
        /// <summary>
        /// 出院时间
        /// </summary>
        public String OutTime { get; set; }
        /// <summary>
        /// 入院科室
        /// </summary>
        public String AdmissionDepart { get; set; }
        /// <summary>
        /// 管床医生姓名
        /// </summary>
        public String AdmissionDoctor { get; set; }
        /// <summary>
        /// 入院状态(1-门诊 0-住院 2-急诊 )
        /// </summary>
        public String AdmissionType { get; set; }
        /// <summary>
        /// 诊断结果
        /// </summary>
        public String DiagnosisResult { get; set; }
        /// <summary>
        /// 医生姓名
        /// </summary>
        public String AuthorName { get; set; }
        /// <summary>
        /// 医生科室
        /// </summary>
        public String AuthorInstitution { get; set; }
        /// <summary>
        /// 医生专业
        /// </summary>
        public String AuthorSpecialty { get; set; }
        /// <summary>
        /// 医生类型
        /// </summary>
        public String AuthorRole { get; set; }
        /// <summary>
        /// 病历内容
        /// </summary>
        public String Content { get; set; }
        /// <summary>
        /// 病历ID
        /// </summary>
        public String DocOrderId { get; set; }
        /// <summary>
        /// 病历名称
        /// </summary>
        public String Title { get; set; }


        /// <summary>
        /// Writes the patient identifiers first, then Organization and RegistryPackage, and finally
        /// Document. The fixed fragments between them close each section before the next one opens.
        /// </summary>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<ProvideAndRegisterDocumentSetRequest xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"urn:hl7-org:v3\" xsi:schemaLocation=\"urn:hl7-org:v3 ../multicacheschemas/ProvideAndRegisterDocumentSetRequest.xsd\">");
            // The root attribute of ID is a fixed literal, and only the extension comes from Id.
            sb.AppendFormat("<ID root=\"请求消息OID\" extension=\"{0}\"/>", SecurityElement.Escape(Id));
           
                sb.AppendFormat("<SourcePatientID>{0}</SourcePatientID>", SecurityElement.Escape(SourcePatientID));
            
                sb.AppendFormat("<SourcePatientName>{0}</SourcePatientName>", SecurityElement.Escape(SourcePatientName));
       
                sb.AppendFormat("<HealthCardId>{0}</HealthCardId>", SecurityElement.Escape(HealthCardId));
           
                sb.AppendFormat("<IdentityId>{0}</IdentityId>", SecurityElement.Escape(IdentityId));

            // Organization opens here and closes after Address, in the same fragment that opens
            // RegistryPackage.
            sb.AppendFormat("<Organization id=\"{0}\">", SecurityElement.Escape(organization));
           
                sb.AppendFormat("<Name>{0}</Name>", SecurityElement.Escape(HospName));
         
                // areaCode is fixed at 028, so TelephoneNumber supplies only the number.
                sb.AppendFormat("<TelephoneNumber areaCode=\"028\" number=\"{0}\"/>", SecurityElement.Escape(TelephoneNumber));
         
                sb.AppendFormat("<EmailAddress address=\"{0}\"/>", SecurityElement.Escape(HospEmailAddress));
           
                // Each HospAddress entry is escaped and passed as a format argument by index: 0
                // country, 1 stateOrProvince, 2 city, 3 street, 4 streetNumber, 5 postalCode.
                // Entries past index 5 are ignored, and fewer than six entries throw
                // FormatException. A null array reaches AppendFormat as a null argument array,
                // which throws ArgumentNullException.
                sb.AppendFormat("<Address city=\"{2}\" country=\"{0}\" postalCode=\"{5}\" stateOrProvince=\"{1}\" street=\"{3}\" streetNumber=\"{4}\"/>", HospAddress == null ? null : HospAddress.Select(a => (object)SecurityElement.Escape(a)).ToArray());
           
            // Opens RegistryPackage and SubmissionSet. The SubmissionSet targets Document.1 with
            // availability status Submitted.
            sb.Append("</Organization> <RegistryPackage> <SubmissionSet targetObject=\"Document.1\" availabilityStatus=\"Submitted\">");
           
                sb.AppendFormat("<SubmissionTime>{0}</SubmissionTime>", SecurityElement.Escape(SubmissionTime));
            
            // UniqueId and SourceId are fixed literals, and no property sets them.
            sb.Append("<UniqueId>1.3.6.1.4.1.21367.2005.3.9999.33</UniqueId><SourceId>3670984664</SourceId>");
            
                // Comments are joined with commas before escaping and followed by a fixed 。, so
                // {"a","b"} becomes a,b。. A null Comments array makes String.Join throw
                // ArgumentNullException. Title is written here inside SubmissionSet, not on
                // Document.
                sb.AppendFormat("<Comments>{0}。</Comments><Title>{1}</Title>", SecurityElement.Escape(String.Join(",", Comments)), SecurityElement.Escape(Title));
            
                sb.AppendFormat("<CreateTime>{0}</CreateTime>", SecurityElement.Escape(CreateTime));
            
                sb.AppendFormat("<ServerOrganization>{0}</ServerOrganization>", SecurityElement.Escape(ServerOrganization));
            
                sb.AppendFormat("<EpisodeID>{0}</EpisodeID>", SecurityElement.Escape(EpisodeID));
            
                sb.AppendFormat("<InTime>{0}</InTime>", SecurityElement.Escape(InTime));
            
                sb.AppendFormat("<OutTime>{0}</OutTime>", SecurityElement.Escape(OutTime));
            
                sb.AppendFormat("<AdmissionDepart>{0}</AdmissionDepart>", SecurityElement.Escape(AdmissionDepart));
            
                sb.AppendFormat("<AdmissionDoctor>{0}</AdmissionDoctor>", SecurityElement.Escape(AdmissionDoctor));
            
                // AdmissionType is copied as given, with no check against the listed codes.
                sb.AppendFormat("<AdmissionType>{0}</AdmissionType>", SecurityElement.Escape(AdmissionType));
            
                sb.AppendFormat("<DiagnosisResult>{0}</DiagnosisResult>", SecurityElement.Escape(DiagnosisResult));
            
                // The four author values fill a single Author element in argument order: name,
                // institution, specialty, role.
                sb.AppendFormat("<Author> <AuthorName>{0}</AuthorName> <AuthorInstitution>{1}</AuthorInstitution> <AuthorSpecialty>{2}</AuthorSpecialty> <AuthorRole>{3}</AuthorRole> </Author>", 
                    SecurityElement.Escape(AuthorName), SecurityElement.Escape(AuthorInstitution), SecurityElement.Escape(AuthorSpecialty), SecurityElement.Escape(AuthorRole));
         
            // Closes SubmissionSet and RegistryPackage, so Document becomes their sibling under
            // the root.
            sb.Append("</SubmissionSet> </RegistryPackage>");
            
                // DocOrderId becomes the document id. parentDocumentId reuses Id, the same value
                // written as the message ID extension.
                sb.AppendFormat("<Document id=\"{0}\" mimeType=\"text/xml\" parentDocumentRelationship=\"APND\" parentDocumentId=\"{1}\">", SecurityElement.Escape(DocOrderId), SecurityElement.Escape(Id));
            
                // Content is the only value written without escaping, so any markup in it becomes
                // child nodes of Content. The same fragment also closes Document and the root.
                sb.AppendFormat("<Content>{0}</Content> </Document> </ProvideAndRegisterDocumentSetRequest>", Content);

            // Returns the whole message as one string, with no XML declaration in front of the
            // root.
            return sb.ToString();
        }

    }
}
