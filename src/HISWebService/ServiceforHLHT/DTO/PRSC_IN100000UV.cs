/*
 * Holds the parameters of a schedule query and turns them into an HL7 v3 XML query message through
 * ToString. The constructor sets every property to an empty string, so an unset parameter appears
 * as an empty attribute value. ToString writes a fixed header with the message id, interaction id,
 * processing codes and fixed receiver and sender devices. Then it writes one queryByParameter
 * block with the schedule id, date range, department, doctor and resource type. Each property
 * value is inserted as given, with no escaping step.
 */
namespace HISWebService.ServiceforHLHT.DTO
{
    public class PRSC_IN100000UV
    {
        public PRSC_IN100000UV()
        {
            //消息流水号
            ID = "";
            //消息创建时间
            CreationTime = "";
            //查询ID
            QueryByParameterqueryId = "";
            //排班标识
            ScheduleIdvalueitem = "";
            //排班开始日期
            EffectiveTimevaluelow = "";
            //排班结束日期
            EffectiveTimevaluehigh = "";
            //排班科室代码
            ResourceDeptvalueitem = "";
            ResourceDeptsemanticsText = "";
            //出诊医生标识
            EmployeeIdvalueitem = "";
            //出诊医生身份证号码
            QueryByParameteremployeeIdvalueitem = "";
            EmployeeIdsemanticsText = "";
            //资源类型
            QueryByParameterslotTpyevalue = "";
            SlotTpyevalueoriginalText = "";
        }
        /// <summary>
        /// Property names are flattened XML paths. For example, EffectiveTimevaluelow becomes
        /// queryByParameter/effectiveTime/value/low, and the spelling slotTpye matches the element
        /// name that ToString writes.
        /// </summary>
        public string ID { get; set; }
        public string CreationTime { get; set; }
        public string QueryByParameterqueryId { get; set; }
        public string ScheduleIdvalueitem { get; set; }
        public string EffectiveTimevaluelow { get; set; }
        public string EffectiveTimevaluehigh { get; set; }
        public string ResourceDeptvalueitem { get; set; }
        public string ResourceDeptsemanticsText { get; set; }
        public string EmployeeIdvalueitem { get; set; }
        public string QueryByParameteremployeeIdvalueitem { get; set; }
        public string EmployeeIdsemanticsText { get; set; }
        public string QueryByParameterslotTpyevalue { get; set; }
        public string SlotTpyevalueoriginalText { get; set; }

        /// <summary>
        /// No value passes through an escaping step, so each one must be plain attribute text. A
        /// value holding a double quote would end its attribute early, and one holding &lt; would
        /// start markup.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("<PRSC_IN100000UV ITSVersion = \"XML_1.0\" xmlns = \"urn:hl7-org:v3\">");
            sb.Append("<!--id - 消息流水号-->");
            sb.AppendFormat("<id root = \"2.16.156.10011.2.5.1.1\" extension = \"{0}\" />",ID);
            sb.Append("<!--creationTime - 消息创建时间-->");
            sb.AppendFormat("<creationTime value = \"{0}\" />",CreationTime);
            sb.Append("<!--interactionId - 消息的服务标识-->");
            // The interaction id, processing code P and acknowledgement code AL are literals and
            // do not come from any property.
            sb.Append("<interactionId root = \"2.16.156.10011.2.5.1.2\" extension = \"PRPA_IN900300UV02009\" />");
            sb.Append("<!--processingCode - 处理代码。标识此消息是否是产品、训练、调试系统的一部分。D：调试；P：产品；T：训练-->");
            sb.Append("<processingCode code = \"P\" />");
            sb.Append("<!--processingModeCode - 处理模型代码。定义此消息是一个文档处理还是一个初始装载的一部分。A：存档；I：初始装载；R：从存档中恢复；T：当前处理，间隔传递。-->");
            sb.Append("<processingModeCode />");
            sb.Append("<!--acceptAckCode - 接收确认类型 AL：总是确认；NE：从不确认；ER：仅在错误 / 或拒绝时确认；SU：仅在成功完成时确认。-->");
            sb.Append("<acceptAckCode code = \"AL\" />");
            sb.Append("<receiver typeCode = \"RCV\">");
            sb.Append("<device classCode = \"DEV\" determinerCode = \"INSTANCE\">");
            sb.Append("<id>");
            sb.Append("<item root = \"2.16.156.10011.2.5.1.3\" extension = \"1111\" />");
            sb.Append("</id>");
            sb.Append("</device>");
            sb.Append("</receiver>");
            sb.Append("<sender typeCode = \"SND\">");
            sb.Append("<device classCode = \"DEV\" determinerCode = \"INSTANCE\">");
            sb.Append("<id>");
            sb.Append("<item root = \"2.16.156.10011.2.5.1.3\" extension = \"222\" />");
            sb.Append("</id>");
            sb.Append("</device>");
            sb.Append("</sender>");
            // This block uses controlActProcess classCode ACTN, where the schedule message uses
            // CACT.
            sb.Append("<controlActProcess classCode = \"ACTN\" moodCode = \"EVN\">");
            sb.Append("<queryByParameter>");
            sb.Append("<!--查询ID-->");
            // The query id has only an extension attribute and no root, unlike the other
            // identifiers in this message.
            sb.AppendFormat("<queryId extension = \"{0}\" />",QueryByParameterqueryId);
            sb.Append("<statusCode />");
            sb.Append("<!--排班标识-->");
            sb.Append("<scheduleId>");
            sb.Append("<value>");
            sb.AppendFormat("<item root = \"2.16.156.10011.2.5.1.20\" extension = \"{0}\" />",ScheduleIdvalueitem);
            sb.Append("</value>");
            sb.Append("</scheduleId>");
            sb.Append("<!--排班时段-->");
            // The range is passed through unchanged. Whatever format the caller put in
            // EffectiveTimevaluelow and EffectiveTimevaluehigh is what the receiver gets.
            sb.Append("<effectiveTime>");
            sb.Append("<value>");
            sb.AppendFormat("<low value = \"{0}\" />",EffectiveTimevaluelow);
            sb.AppendFormat("<high value = \"{0}\" />",EffectiveTimevaluehigh);
            sb.Append("</value>");
            sb.Append("</effectiveTime>");
            sb.Append("<!--排班科室-->");
            sb.Append("<resourceDept>");
            sb.Append("<value>");
            sb.AppendFormat("<item root = \"2.16.156.10011.1.26\" extension = \"{0}\" />",ResourceDeptvalueitem);
            sb.Append("</value>");
            sb.AppendFormat("<semanticsText value = \"{0}\" />",ResourceDeptsemanticsText);
            sb.Append("</resourceDept>");
            sb.Append("<!--出诊医生-->");
            // employeeId holds two items in one value: EmployeeIdvalueitem under root
            // 2.16.156.10011.1.4 and QueryByParameteremployeeIdvalueitem under root
            // 2.16.156.10011.1.3. Both are always written, even when empty.
            sb.Append("<employeeId>");
            sb.Append("<value>");
            sb.AppendFormat("<item root = \"2.16.156.10011.1.4\" extension = \"{0}\" />",EmployeeIdvalueitem);
            sb.AppendFormat("<item root = \"2.16.156.10011.1.3\" extension = \"{0}\" />",QueryByParameteremployeeIdvalueitem);
            sb.Append("</value>");
            sb.AppendFormat("<semanticsText value = \"{0}\" />",EmployeeIdsemanticsText);
            sb.Append("</employeeId>");
            sb.Append("<!--资源类型-->");
            sb.Append("<slotTpye>");
            // code is opened rather than self-closed, because its displayName child is taken from
            // SlotTpyevalueoriginalText before the closing tag.
            sb.AppendFormat("<code code = \"{0}\" codeSystem = \"2.16.156.10011.2.5.1.22\" codeSystemName = \"排班资源类型代码\" >",QueryByParameterslotTpyevalue);
            sb.AppendFormat("<displayName value = \"{0}\" />",SlotTpyevalueoriginalText);
            sb.Append("</code>");
            sb.Append("</slotTpye>");
            sb.Append("</queryByParameter>");
            sb.Append("</controlActProcess>");
            sb.Append("</PRSC_IN100000UV>");
            return sb.ToString();
        }
    }
}
