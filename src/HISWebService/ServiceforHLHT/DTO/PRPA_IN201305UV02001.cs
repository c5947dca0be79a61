/*
 * Serializes a patient query into a PRPA_IN201305UV02 XML string whose interactionId extension is
 * PRPA_IN900300UV02006. The query parameters are a parameter-list ID, a gender code and its
 * display name, a livingSubjectId and a name. ToString writes the message roughly one tag per
 * call, and the XML comments it emits travel in the output. The receiver and sender IDs, the
 * processing codes and every OID root are fixed literals. Only the eight properties change from
 * one message to the next.
 */
using System;
using System.Text;

namespace HISWebService.ServiceforHLHT.DTO
{
    public class PRPA_IN201305UV02001
    {
        /// <summary>
        /// Written as the message id extension under root 2.16.156.10011.2.5.1.1.
        /// </summary>
        public String ID { get; set; }
        public String CreationTime { get; set; }
        /// <summary>
        /// Written as the queryId extension and kept separate from ID, so the two may differ.
        /// </summary>
        public String QueryId { get; set; }
        public String ParameterListId { get; set; }
        /// <summary>
        /// Written as the code attribute of the gender value, against the fixed code system
        /// 2.16.156.10011.2.3.3.4.
        /// </summary>
        public String LivingSubjectAdministrativeGende { get; set; }
        /// <summary>
        /// Written as a displayName child inside that same gender value element.
        /// </summary>
        public String LivingSubjectAdministrativeGenderValueDisplayName { get; set; }
        /// <summary>
        /// Written under root 2.16.156.10011.1.3, the same root that PRPA_IN201304UV02 uses for
        /// IdCard.
        /// </summary>
        public String livingSubjectId { get; set; }
        /// <summary>
        /// The only property that passes through SecurityElement.Escape. It lands in the value
        /// attribute of part.
        /// </summary>
        public String livingSubjectName { get; set; }

        /// <summary>
        /// Every fragment goes through AppendFormat, including the literal ones. Any brace added to
        /// a literal must therefore be doubled as {{ or }}, or the call throws FormatException.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<PRPA_IN201305UV02 xmlns:xsi = \"http://www.w3.org/2001/XMLSchema-instance\" ITSVersion = \"XML_1.0\">");
            // XML comments such as this one become part of the returned string; they are not just
            // notes in the source.
            sb.AppendFormat("<!--id - 消息流水号-->");
            sb.AppendFormat("<id root = \"2.16.156.10011.2.5.1.1\" extension = \"{0}\"/>", ID);
            sb.AppendFormat("<!--creationTime - 消息创建时间-->");
            sb.AppendFormat("<creationTime value = \"{0}\"/>", CreationTime);
            sb.AppendFormat("<!--interactionId - 消息的服务标识-->");
            sb.AppendFormat("<interactionId root = \"2.16.156.10011.2.5.1.2\" extension = \"PRPA_IN900300UV02006\"/>");
            sb.AppendFormat("<!--processingCode - 处理代码。标识此消息是否是产品、训练、调试系统的一部分。D：调试；P：产品；T：训练-->");
            sb.AppendFormat("<processingCode code = \"P\"/>");
            sb.AppendFormat("<!--processingModeCode - 处理模型代码。定义此消息是一个文档处理还是一个初始装载的一部分。A：存档；I：初始装载；R：从存档中恢复；T：当前处理，间隔传递。-->");
            // processingModeCode is written as an empty element with no code attribute, and so is
            // statusCode further down.
            sb.AppendFormat("<processingModeCode/>");
            sb.AppendFormat("<!--acceptAckCode - 接收确认类型 AL：总是确认；NE：从不确认；ER：仅在错误 / 或拒绝时确认；SU：仅在成功完成时确认。-->");
            sb.AppendFormat("<acceptAckCode code = \"AL\"/>");
            sb.AppendFormat("<receiver typeCode = \"RCV\">");
            sb.AppendFormat("<device classCode = \"DEV\" determinerCode = \"INSTANCE\">");
            sb.AppendFormat("<id>");
            // The receiver item extension is fixed at 1111 and the sender's at 222, and no
            // property sets either one.
            sb.AppendFormat("<item root = \"2.16.156.10011.2.5.1.3\" extension = \"1111\"/>");
            sb.AppendFormat("</id>");
            sb.AppendFormat("</device>");
            sb.AppendFormat("</receiver>");
            sb.AppendFormat("<sender typeCode = \"SND\">");
            sb.AppendFormat("<device classCode = \"DEV\" determinerCode = \"INSTANCE\">");
            sb.AppendFormat("<id>");
            sb.AppendFormat("<item root = \"2.16.156.10011.2.5.1.3\" extension = \"222\"/>");
            sb.AppendFormat("</id>");
            sb.AppendFormat("</device>");
            sb.AppendFormat("</sender>");

            // This controlActProcess uses classCode INFO, where the other query message uses CACT.
            sb.AppendFormat("<controlActProcess classCode = \"INFO\" moodCode = \"EVN\">");
            sb.AppendFormat("<queryByParameter>");
            sb.AppendFormat("<!--查询标识-->");
            sb.AppendFormat("<queryId extension = \"{0}\"/>",QueryId);
            sb.AppendFormat("<statusCode/>");
            sb.AppendFormat("<parameterList>");
            sb.AppendFormat("<!--就诊卡号-->");
            // ParameterListId becomes the id directly under parameterList, rooted at
            // 2.16.156.10011.2.5.1.6.
            sb.AppendFormat("<id root = \"2.16.156.10011.2.5.1.6\" extension = \"{0}\"/>",ParameterListId);
            sb.AppendFormat("<!--患者性别-->");
            sb.AppendFormat("<livingSubjectAdministrativeGender>");
            // The value element opened here stays open so that the displayName child can go inside
            // it before it closes.
            sb.AppendFormat("<value code = \"{0}\" codeSystem = \"2.16.156.10011.2.3.3.4\" codeSystemName = \"生理性别代码表(GB / T 2261.1)\">",LivingSubjectAdministrativeGende);
            sb.AppendFormat("<displayName value = \"{0}\"/>",LivingSubjectAdministrativeGenderValueDisplayName);
            sb.AppendFormat("</value>");
            sb.AppendFormat("<semanticsText/>");
            sb.AppendFormat("</livingSubjectAdministrativeGender>");
            sb.AppendFormat("<!--患者身份证号-->");
            sb.AppendFormat("<livingSubjectId>");
            sb.AppendFormat("<value>");
            sb.AppendFormat("<item root = \"2.16.156.10011.1.3\" extension = \"{0}\"/>",livingSubjectId);
            sb.AppendFormat("</value>");
            sb.AppendFormat("<semanticsText/>");
            sb.AppendFormat("</livingSubjectId>");
            sb.AppendFormat("<!--患者姓名-->");
            sb.AppendFormat("<livingSubjectName>");
            sb.AppendFormat("<value>");
            sb.AppendFormat("<item>");
            // Escaping matters here because the name sits inside a quoted attribute, where a raw
            // quote would end the value early.
            sb.AppendFormat("<part value = \"{0}\"/>",System.Security.SecurityElement.Escape(livingSubjectName));
            sb.AppendFormat("</item>");
            sb.AppendFormat("</value>");
            sb.AppendFormat("<semanticsText/>");
            sb.AppendFormat("</livingSubjectName>");
            sb.AppendFormat("</parameterList>");
            sb.AppendFormat("</queryByParameter>");
            // Closes controlActProcess and then the root, which completes the nesting opened at
            // the top.
            sb.AppendFormat("</controlActProcess>");
            sb.AppendFormat("</PRPA_IN201305UV02>");
            return sb.ToString();


        }
    }
}
