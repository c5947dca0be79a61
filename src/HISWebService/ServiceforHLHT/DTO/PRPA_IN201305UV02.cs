/*
 * Serializes a patient-ID query into a PRPA_IN201305UV02 XML string. Callers set the properties
 * and then call ToString. Id is written twice: once as the message ID and once as the queryId
 * extension. ReceiverId and SenderId fill the receiver and sender device IDs. Every value is
 * inserted with AppendFormat exactly as given.
 */
using System;
using System.Linq;
using System.Text;

namespace HISWebService.ServiceforHLHT.DTO
{
    /// <summary>
    /// 患者ID查询接口CDA-对象
    /// </summary>
    public class PRPA_IN201305UV02
    {
        //消息流水号
        public String Id { get; set; }
        //消息创建时间  时间戳：YYYYMMDDHHmmss
        public String CreationTime { get; set; }
        //匹配度小于或者目标值 
        public int TypeValue { get; set; }
        //值说明
        public String ValueMemo { get; set; }
        //患者ID
        public String PatId { get; set; }
        //患者ID文本说明
        public String PatIdMemo { get; set; }
        //接收方流水号
        public String ReceiverId { get; set; }
        //发送方流水号
        public String SenderId { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // The root declares only the xsi prefix, which the value element's xsi:type attribute
            // needs. It sets no default namespace, so the elements carry none.
            sb.Append("<PRPA_IN201305UV02  ITSVersion=\"XML_1.0\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" >");
            
                sb.AppendFormat("<id root=\"2.16.156.10011.0\" extension=\"{0}\"/>", Id);
      
                sb.AppendFormat("<creationTime value=\"{0}\"/>",CreationTime);

            sb.Append("<interactionId root=\"2.16.840.1.113883.1.6\" extension=\"PRPA_IN201305UV02\"/>");
          
                // The processing codes are fixed, while the two device extensions come from
                // ReceiverId and SenderId in that order.
                sb.AppendFormat("<processingCode code=\"P\"/><processingModeCode code=\"R\"/><acceptAckCode code=\"AL\"/><receiver typeCode=\"RCV\"><device classCode=\"DEV\" determinerCode=\"INSTANCE\"><id root=\"2.16.156.10011.0.1.1\" extension=\"{0}\"/></device></receiver><sender typeCode=\"SND\"><device classCode=\"DEV\" determinerCode=\"INSTANCE\"><id root=\"2.16.156.10011.0.1.2\" extension=\"{1}\"/></device></sender>",ReceiverId,SenderId);
         
                // Reuses Id as the queryId extension, sets the query status to new and asks for an
                // initial quantity of 2.
                sb.AppendFormat("<controlActProcess classCode=\"CACT\" moodCode=\"EVN\"><code code=\"PRPA_TE201305UV02\" codeSystem=\"2.16.840.1.113883.1.6\"/><queryByParameter><queryId root=\"2.16.156.10011.0\" extension=\"{0}\"/><statusCode code=\"new\"/> <initialQuantity value=\"2\"/><matchCriterionList><minimumDegreeMatch>", Id);
           
                // TypeValue is written as the minimum degree of match; for example, 80 gives
                // value="80". ValueMemo becomes the text of semanticsText.
                sb.AppendFormat("<value xsi:type=\"INT\" value=\"{0}\"/><semanticsText>{1}</semanticsText>",TypeValue,ValueMemo);

            sb.Append("</minimumDegreeMatch></matchCriterionList><parameterList><livingSubjectId>");

          
                // PatId uses the same ID root, 2.16.156.10011.0.2.2, that the registration
                // messages use for patient IDs.
                sb.AppendFormat("<value root=\"2.16.156.10011.0.2.2\" extension=\"{0}\"/>",PatId);

            
                sb.AppendFormat("<semanticsText>{0}</semanticsText>",PatIdMemo);

            // Closes livingSubjectId, then parameterList, queryByParameter, controlActProcess and
            // the root, in reverse order of opening.
            sb.Append("</livingSubjectId></parameterList></queryByParameter></controlActProcess></PRPA_IN201305UV02>");
            return sb.ToString();
        }

    }
}
