/*
 * Holds one doctor schedule slot as strings and turns it into an HL7 v3 XML message through
 * ToString. The constructor gives every property an empty string, and callers fill in the
 * properties before calling ToString. ToString builds the document in one pass. It appends a fixed
 * header with the message id, processing and acknowledgement codes and fixed receiver and sender
 * devices. Then it writes the data enterer, followed by a single schedule holding one resource
 * slot, its doctor and one time frame. Most values pass through Esc before they are placed inside
 * attribute quotes.
 */
namespace HISWebService.ServiceforHLHT.DTO
{
    public class PRSC_IN030102UV
    {
        /// <summary>
        /// Starting every property at an empty string means a property the caller never sets still
        /// appears in the XML, as an empty attribute value such as extension = "".
        /// </summary>
        public PRSC_IN030102UV()
        {
            //消息流水号
            ID = "";
            //消息创建时间
            CreationTime = "";
            //操作人
            AssignedPersonid = "";
            //操作人姓名
            AssignedPersonname = "";
            //排班标识
            ResourceSlotid = "";
            //亚专业
            ResourceSlotprofession = "";
            ResourceSlotprofessiondisplayName = "";
            //资源总数
            ResourceSlottotalNumber = "";
            //科室标识
            ResourceSlotdeptId = "";
            //资源级别
            ResourceSlotcode = "";
            ResourceSlotcodedisplayName = "";
            //医护人员标识
            IdentifiedEntityid = "";
            //人员类型
            IdentifiedEntitycode = "";
            IdentifiedEntitycodedisplayName = "";
            //出诊医生身份证号
            IdentifiedEntityPersonid = "";
            //出诊医生姓名
            IdentifiedEntityPersonname = "";
            //分时段资源类型
            ResourceSlottimeFrame = "";
            ResourceSlottimeFramecode = "";
            ResourceSlottimeFramecodeoriginalText = "";
            //分时段资源总数
            ResourceSlottimeFrametotalFrameNumber = "";
            //排班开始日期时间
            ResourceSlottimeFrameeffectiveTimelow = "";
            //排班结束日期时间
            ResourceSlottimeFrameeffectiveTimehigh = "";
            //剩余号数
            ResourceSlottimeFrameremainNumber = "";
        }


        /// <summary>
        /// Property names are flattened XML paths. For example,
        /// ResourceSlottimeFrameeffectiveTimelow ends up as the value attribute of
        /// resourceSlot/timeFrame/effectiveTime/low, and ResourceSlotdeptId ends up in
        /// resourceSlot/deptId/item.
        /// </summary>
        public string ID { get; set; }
        public string CreationTime { get; set; }
        public string AssignedPersonid { get; set; }
        public string AssignedPersonname { get; set; }
        public string ResourceSlotid { get; set; }
        public string ResourceSlotprofession { get; set; }
        public string ResourceSlotprofessiondisplayName { get; set; }
        public string ResourceSlottotalNumber { get; set; }
        public string ResourceSlotdeptId { get; set; }
        public string ResourceSlotcode { get; set; }
        public string ResourceSlotcodedisplayName { get; set; }
        public string IdentifiedEntityid { get; set; }
        public string IdentifiedEntitycode { get; set; }
        public string IdentifiedEntitycodedisplayName { get; set; }
        public string IdentifiedEntityPersonid { get; set; }
        public string IdentifiedEntityPersonname { get; set; }
        public string ResourceSlottimeFrame { get; set; }
        public string ResourceSlottimeFramecode { get; set; }
        public string ResourceSlottimeFramecodeoriginalText { get; set; }
        public string ResourceSlottimeFrametotalFrameNumber { get; set; }
        public string ResourceSlottimeFrameeffectiveTimelow { get; set; }
        public string ResourceSlottimeFrameeffectiveTimehigh { get; set; }
        public string ResourceSlottimeFrameremainNumber { get; set; }

        
        /// <summary>
        /// Replaces the XML special characters &lt;, &gt;, &amp;, " and ' with entity references,
        /// so a value cannot close the surrounding attribute quote or start new markup. For
        /// example, "A&amp;B" is written as A&amp;amp;B, and a value containing " is written with
        /// &amp;quot;.
        /// </summary>
        private static string Esc(string s)
        {
            return System.Security.SecurityElement.Escape(s);
        }

        /// <summary>
        /// Returns the message as one unindented string with no XML declaration. The order of the
        /// Append calls is the element order and nesting, so every opening tag must keep its
        /// matching closing tag at the right place further down.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("<PRSC_IN030102UV ITSVersion=\"XML_1.0\" xmlns=\"urn:hl7-org:v3\">");
            sb.Append("<!--id - 消息流水号-->");
            // ID and CreationTime are placed as given, without Esc, so callers must pass text that
            // needs no escaping, such as digits.
            sb.AppendFormat("<id root = \"2.16.156.10011.2.5.1.1\" extension = \"{0}\"/>",ID);
            sb.Append("<!--creationTime - 消息创建时间-->");
            sb.AppendFormat("<creationTime value = \"{0}\"/>",CreationTime);
            sb.Append("<!--interactionId - 消息的服务标识-->");
            // The interaction id, processing code P and acknowledgement code AL are literals.
            // Changing them means editing these strings, because no property feeds them.
            sb.Append("<interactionId root = \"2.16.156.10011.2.5.1.2\" extension = \"PRPA_IN900300UV02007\"/>");
            sb.Append("<!--processingCode - 处理代码。标识此消息是否是产品、训练、调试系统的一部分。D：调试；P：产品；T：训练-->");
            sb.Append("<processingCode code =\"P\"/>");
            sb.Append("<!--processingModeCode - 处理模型代码。定义此消息是一个文档处理还是一个初始装载的一部分。A：存档；I：初始装载；R：从存档中恢复；T：当前处理，间隔传递。-->");
            sb.Append("<processingModeCode/>"); 
            sb.Append("<!--acceptAckCode - 接收确认类型 AL：总是确认；NE：从不确认；ER：仅在错误 / 或拒绝时确认；SU：仅在成功完成时确认。-->");
            sb.Append("<acceptAckCode code = \"AL\"/>");
            // The receiver and sender device ids are fixed literal extensions that do not depend
            // on any property, so every message carries the same pair.
            sb.Append("<receiver typeCode = \"RCV\">");
            sb.Append("<device classCode = \"DEV\" determinerCode = \"INSTANCE\">");
            sb.Append("<id>");
            sb.Append("<item root = \"2.16.156.10011.2.5.1.3\" extension = \"1111\"/>");
            sb.Append("</id>");
            sb.Append("</device>");
            sb.Append("</receiver>");
            sb.Append("<sender typeCode = \"SND\">");
            sb.Append("<device classCode = \"DEV\" determinerCode = \"INSTANCE\">");
            sb.Append("<id>");
            sb.Append("<item root = \"2.16.156.10011.2.5.1.3\" extension = \"222\"/>");
            sb.Append("</id>");
            sb.Append("</device>");
            sb.Append("</sender>");
            sb.Append("<controlActProcess classCode = \"CACT\" moodCode = \"EVN\">");
            // The data enterer nests a PSN assignedPerson inside an ASSIGNED assignedPerson. The
            // two consecutive closing tags below close them innermost first.
            sb.Append("<dataEnterer typeCode = \"ENT\">");
            sb.Append("<assignedPerson classCode = \"ASSIGNED\">");
            sb.Append("<id>");
            sb.AppendFormat("<item root = \"2.16.156.10011.1.4\" extension = \"{0}\"/>",Esc(AssignedPersonid));
            sb.Append("</id>");
            sb.Append("<assignedPerson classCode = \"PSN\" determinerCode = \"INSTANCE\">");
            sb.Append("<name>");
            sb.Append("<item>");
            sb.AppendFormat("<part value = \"{0}\"/>",Esc(AssignedPersonname));
            sb.Append("</item>");
            sb.Append("</name>");
            sb.Append("</assignedPerson>");
            sb.Append("</assignedPerson>");
            sb.Append("</dataEnterer>");
            // Each instance writes exactly one schedule, with one resourceSlot and one timeFrame.
            // The XML comment inside only notes that subject may repeat in the message format.
            sb.Append("<subject typeCode = \"SUBJ\">");
            sb.Append("<!--可重复-->");
            sb.Append("<schedule classCode = \"SCH\" moodCode = \"EVN\">");
            sb.Append("<resourceSlot classCode = \"SLOT\" moodCode = \"EVN\">");
            sb.Append("<id>");
            sb.Append("<!--排班标识-->");
            sb.AppendFormat("<item root = \"2.16.156.10011.2.5.1.20\" extension = \"{0}\"/>",Esc(ResourceSlotid));
            sb.Append("</id>");
            sb.Append("<!--亚专业-->");
            // profession is opened rather than self-closed, because its displayName child is
            // appended next and the closing tag follows. The codeSystemName text is a fixed label.
            sb.AppendFormat("<profession code = \"{0}\" codeSystem = \"2.16.156.10011.2.3.2.62\" codeSystemName = \"医疗卫生机构业务科室分类与代码表\">",Esc(ResourceSlotprofession));
            sb.AppendFormat("<displayName value = \"{0}\"/>",Esc(ResourceSlotprofessiondisplayName));
            sb.Append("</profession>");
            sb.Append("<!--资源总数-->");
            sb.AppendFormat("<totalNumber value = \"{0}\"/>",Esc(ResourceSlottotalNumber));
            sb.Append("<deptId>");
            sb.Append("<!--科室标识-->");
            sb.AppendFormat("<item root = \"2.16.156.10011.1.26\" extension = \"{0}\"/>",Esc(ResourceSlotdeptId));
            sb.Append("</deptId>");
            sb.Append("<!--资源级别-->");
            sb.AppendFormat("<code code = \"{0}\" codeSystem = \"2.16.156.10011.2.5.1.21\" codeSystemName = \"资源级别代码\" >",Esc(ResourceSlotcode));
            sb.AppendFormat("<displayName value = \"{0}\"/>",Esc(ResourceSlotcodedisplayName));
            sb.Append("</code>");
            // The slot's statusCode, effectiveTime and priorityCode are always written as empty
            // elements. The schedule's start and end times are written only inside timeFrame
            // below.
            sb.Append("<statusCode/>");
            sb.Append("<effectiveTime/>");
            sb.Append("<priorityCode/>");
            // directTarget carries the visiting doctor. IdentifiedEntityid goes under root
            // 2.16.156.10011.1.4, the same root used for AssignedPersonid, while
            // IdentifiedEntityPersonid goes under root 2.16.156.10011.1.3.
            sb.Append("<directTarget typeCode = \"DIR\">");
            sb.Append("<!--出诊医生信息-->");
            sb.Append("<IdentifiedEntity classCode = \"CONS\">");
            sb.Append("<!--出诊医生医护人员标识-->");
            sb.Append("<id>");
            sb.AppendFormat("<item root = \"2.16.156.10011.1.4\" extension = \"{0}\"/>",Esc(IdentifiedEntityid));
            sb.Append("</id>");
            sb.Append("<!--专业职务类别-->");
            sb.AppendFormat("<code code = \"{0}\" codeSystem = \"2.16.156.10011.2.3.1.209\" codeSystemName = \"专业技术职务类别代码表\">",Esc(IdentifiedEntitycode));
            sb.AppendFormat("<displayName value = \"{0}\"/>",Esc(IdentifiedEntitycodedisplayName));
            sb.Append("</code>");
            sb.Append("<Person classCode = \"PSN\" determinerCode = \"INSTANCE\">");
            sb.Append("<!--身份证号-->");
            sb.Append("<id>");
            sb.AppendFormat("<item root = \"2.16.156.10011.1.3\" extension = \"{0}\"/>",Esc(IdentifiedEntityPersonid));
            sb.Append("</id>");
            sb.Append("<!--出诊医生姓名-->");
            sb.Append("<name>");
            sb.Append("<item>");
            sb.AppendFormat("<part value = \"{0}\"/>",Esc(IdentifiedEntityPersonname));
            sb.Append("</item>");
            sb.Append("</name>");
            sb.Append("</Person>");
            sb.Append("</IdentifiedEntity>");
            sb.Append("</directTarget>");
            sb.Append("<!--分时段信息 1..* -->");
            sb.Append("<timeFrame>");
            sb.Append("<!--分时段资源类型-->");
            sb.AppendFormat("<code code = \"{0}\" codeSystem = \"2.16.156.10011.2.5.1.22\" codeSystemName = \"排班资源类型代码\">",Esc(ResourceSlottimeFramecode));
            // The time frame's displayName is filled from ResourceSlottimeFramecodeoriginalText,
            // beside the code taken from ResourceSlottimeFramecode.
            sb.AppendFormat("<displayName value = \"{0}\"/>",Esc(ResourceSlottimeFramecodeoriginalText));
            sb.Append("</code>");
            sb.Append("<!--分时段资源总数-->");
            sb.AppendFormat("<totalFrameNumber value = \"{0}\"/>",Esc(ResourceSlottimeFrametotalFrameNumber));
            sb.Append("<!--排班开始、结束日期时间-->");
            sb.Append("<effectiveTime>");
            // The start and end values are only escaped, never parsed or reformatted, so callers
            // must already hold them in the form the receiver expects.
            sb.AppendFormat("<low value = \"{0}\"/>",Esc(ResourceSlottimeFrameeffectiveTimelow));
            sb.AppendFormat("<high value = \"{0}\"/>",Esc(ResourceSlottimeFrameeffectiveTimehigh));
            sb.Append("</effectiveTime>");
            sb.Append("<!--剩余号数-->");
            // remainNumber and totalFrameNumber are separate strings, and nothing here compares
            // them or checks that they are numbers.
            sb.AppendFormat("<remainNumber value = \"{0}\"/>",Esc(ResourceSlottimeFrameremainNumber));
            sb.Append("</timeFrame>");
            sb.Append("</resourceSlot>");
            sb.Append("</schedule>");
            sb.Append("</subject>");
            sb.Append("</controlActProcess>");
            // Closing the root element completes the document, and the builder's text is returned
            // as is.
            sb.Append("</PRSC_IN030102UV>");
            return sb.ToString();
        }
    }
}
