/*
 * Builds an outpatient settlement HL7 v3 message as XML text from its string properties. ToString
 * writes a fixed message header, the receiver and sender device ids, and then a financial
 * transaction with the settlement id, encounter type code, amount and patient id. Every property
 * passes through SecurityElement.Escape, and a null property leaves an empty attribute value.
 */
using System.Security;
using System.Text;

namespace HISWebService.ServiceforHLHT.DTO
{
    /// <summary>
    /// 门诊结算信息新增消息（PRPA_IN401001UV03）
    /// </summary>
    public class PRPA_IN401001UV03
    {
        public string Id { get; set; }
        public string CreationTime { get; set; }
        /// <summary>
        /// 就诊（结算）标识
        /// </summary>
        public string CareEventID { get; set; }
        public string PatientId { get; set; }
        /// <summary>
        /// 就诊类别
        /// </summary>
        public string TypeOfEncounter { get; set; }
        /// <summary>
        /// 结算金额
        /// </summary>
        public string OutAccount { get; set; }
        public string ReceiverId { get; set; }
        public string SenderId { get; set; }

        /// <summary>
        /// Values are inserted unchanged apart from escaping, so CreationTime and OutAccount must
        /// already be in the receiver's format. The amount is always labelled CNY.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<PRPA_IN401001UV03 ITSVersion=\"XML_1.0\" xmlns=\"urn:hl7-org:v3\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"urn:hl7-org:v3 ../multicacheschemas/PRPA_IN401001UV03.xsd\">");
            // Id becomes the message id extension, and CreationTime becomes the creationTime
            // value.
            sb.AppendFormat("<id root=\"2.16.156.10011.0\" extension=\"{0}\"/><creationTime value=\"{1}\"/>", SecurityElement.Escape(Id), SecurityElement.Escape(CreationTime));
            sb.Append("<interactionId root=\"2.16.840.1.113883.1.6\" extension=\"PRPA_IN401001UV03\"/><processingCode code=\"P\"/><processingModeCode code=\"R\"/><acceptAckCode code=\"AL\"/>");
            sb.AppendFormat("<receiver typeCode=\"RCV\"><device classCode=\"DEV\" determinerCode=\"INSTANCE\"><id root=\"2.16.156.10011.0.1.1\" extension=\"{0}\"/></device></receiver>", SecurityElement.Escape(ReceiverId));
            sb.AppendFormat("<sender typeCode=\"SND\"><device classCode=\"DEV\" determinerCode=\"INSTANCE\"><id root=\"2.16.156.10011.0.1.2\" extension=\"{0}\"/></device></sender>", SecurityElement.Escape(SenderId));
            sb.Append("<controlActProcess classCode=\"CACT\" moodCode=\"EVN\"><subject typeCode=\"SUBJ\"><financialTransaction classCode=\"XACT\" moodCode=\"EVN\">");
            // CareEventID is the transaction id, and TypeOfEncounter becomes the code attribute
            // under the fixed encounter type code system.
            sb.AppendFormat("<id root=\"2.16.156.10011.1.12\" extension=\"{0}\"/><code code=\"{1}\" codeSystem=\"2.16.156.10011.2.3.1.271\" codeSystemName=\"就诊类别代码表\"/>", SecurityElement.Escape(CareEventID), SecurityElement.Escape(TypeOfEncounter));
            sb.AppendFormat("<statusCode code=\"completed\"/><amt value=\"{0}\" currency=\"CNY\"/>", SecurityElement.Escape(OutAccount));
            // PatientId is placed on the patient as the transaction's subject.
            sb.AppendFormat("<subject typeCode=\"SBJ\"><patient classCode=\"PAT\"><id root=\"2.16.156.10011.0.2.2\" extension=\"{0}\"/></patient></subject>", SecurityElement.Escape(PatientId));
            sb.Append("</financialTransaction></subject></controlActProcess></PRPA_IN401001UV03>");
            return sb.ToString();
        }
    }
}
