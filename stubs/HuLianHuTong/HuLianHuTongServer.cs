// 替代程序：互联互通的医院信息集成平台（http://127.0.0.1:8821/）。真平台无法取得；本程序提供两个 SOAP 服务（?wsdl 可取）：
//   HIPService.asmx      HIPMessageServer(action, message)：ConfigPip HuLianHuTongServersConfig/HIPMessageServerUrl 所指。
//                        按 action 把 HL7 消息登记到它持有的患者、就诊卡、医护人员、科室、医嘱、就诊、文档、排班、转诊中，
//                        或按查询消息的参数找出持有的记录，以 HL7 确认消息（acknowledgement AA/AE）应答。
//   DiagnoseService.asmx FindResDiagnosis(code, name, type)：HuLianHuTongServersConfig/DiagnoseWebServersUrl 所指。
//                        在它持有的 ICD-10 诊断表（icd10.json）中按本地诊断编码或名称找标准诊断，找不到时名称为“失败”。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace Stubs.HuLianHuTong
{
    public static class HuLianHuTongServer
    {
        private const string Ns = "http://tempuri.org/";

        /// <summary>
        /// action → 记录类别、处理方式（add 新增、update 修改、merge 合并、query 查询）、记录标识所在的元素路径
        /// </summary>
        private static readonly Dictionary<string, string[]> Actions = new Dictionary<string, string[]>
        {
            { "PatientRegistryAddRequest", new[] { "患者", "add", "patient/id" } },
            { "PatientRegistryReviseRequest", new[] { "患者", "update", "patient/id" } },
            { "PatientRegistryDuplicatesResolved", new[] { "患者", "merge", "patient/id", "priorRegisteredRole/id" } },
            { "PatientRegistryFindCandidatesQuery", new[] { "患者", "query" } },
            { "VisitingCardInfoAdd", new[] { "就诊卡", "add", "patient/id" } },
            { "VisitingCardInfoUpdate", new[] { "就诊卡", "update", "patient/id" } },
            { "VisitingCardInfoSelect", new[] { "就诊卡", "query" } },
            { "AddProviderRequest", new[] { "医护人员", "add", "healthCareProvider/id" } },
            { "UpdateProviderRequest", new[] { "医护人员", "update", "healthCareProvider/id" } },
            { "ProviderDetailsQuery", new[] { "医护人员", "query" } },
            { "AddOrganizationRequest", new[] { "科室", "add", "subject1/assignedEntity/id" } },
            { "UpdateOrganizationRequest", new[] { "科室", "update", "subject1/assignedEntity/id" } },
            { "OrganizationDetailQuery", new[] { "科室", "query" } },
            { "AddActOrder", new[] { "医嘱", "add", "substanceAdministrationRequest/id" } },
            { "ActOrderQuery", new[] { "医嘱", "query" } },
            { "ActOrderQueryZY", new[] { "医嘱", "query" } },
            { "AmbulatoryEncounterStarted", new[] { "就诊", "add", "encounterEvent/id" } },
            { "InpatientEncounterStarted", new[] { "就诊", "add", "encounterEvent/id" } },
            { "InpatientEncounterCompleted", new[] { "就诊", "update", "encounterEvent/id" } },
            { "FindAmbulatoryEncountersQuery", new[] { "就诊", "query" } },
            { "FindEncountersStartedQuery", new[] { "就诊", "query" } },
            { "FindEncountersCompletedQuery", new[] { "就诊", "query" } },
            { "OutpatientSettlementAdd", new[] { "结算", "add", "financialTransaction/id" } },
            { "ProvideAndRegisterDocumentSet-b", new[] { "文档", "add", "ID" } },
            { "SourceSchedulingInsert", new[] { "排班", "add", "resourceSlot/id" } },
            { "SourceSchedulingUpdate", new[] { "排班", "update", "resourceSlot/id" } },
            { "SourceSchedulingSelect", new[] { "排班", "query" } },
            { "Inpatienttransferinsert", new[] { "转诊", "add", "encounterEvent/id" } },
            { "InpatienttransferUpdate", new[] { "转诊", "update", "encounterEvent/id" } },
            { "InpatienttransferSelect", new[] { "转诊", "query" } }
        };

        /// <summary>
        /// 持有的记录：类别 → 标识 → 消息
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, XmlElement>> Held = new Dictionary<string, Dictionary<string, XmlElement>>();

        public static void Start()
        {
            JArray icd10 = JArray.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HuLianHuTong", "icd10.json")));
            Program.Listen("http://127.0.0.1:8821/", (request, body) =>
            {
                bool hip = request.Url.AbsolutePath.EndsWith("/HIPService.asmx", StringComparison.OrdinalIgnoreCase);
                if (request.HttpMethod == "GET")
                {
                    return hip ? Wsdl(request.Url, "HIPMessageServer", "action", "message") : Wsdl(request.Url, "FindResDiagnosis", "code", "name", "type");
                }
                XmlDocument envelope = new XmlDocument();
                envelope.LoadXml(body);
                XmlElement call = (XmlElement)envelope.SelectSingleNode("//*[local-name()='Body']/*");
                Func<string, string> arg = name => call.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == name).Select(e => e.InnerText).FirstOrDefault() ?? "";
                string result;
                lock (Held)
                {
                    result = hip ? HIPMessageServer(arg("action"), arg("message")) : FindResDiagnosis(icd10, arg("code"), arg("name"), arg("type"));
                }
                return "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><" + call.LocalName + "Response xmlns=\"" + Ns + "\"><"
                    + call.LocalName + "Result>" + SecurityElement.Escape(result) + "</" + call.LocalName + "Result></" + call.LocalName + "Response></soap:Body></soap:Envelope>";
            });
        }

        /// <summary>
        /// 处理一条 HL7 消息，返回 MCCI_IN000002UV01 确认消息
        /// </summary>
        public static string HIPMessageServer(string action, string message)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(message);
            }
            catch (XmlException ex)
            {
                return Ack("", "AE", "消息不是合法的XML：" + ex.Message, null);
            }
            string messageId = Id(doc.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName.ToLower() == "id"));
            string[] rule;
            if (!Actions.TryGetValue(action, out rule))
            {
                return Ack(messageId, "AE", "平台不支持的服务：" + action, null);
            }
            if (!Held.ContainsKey(rule[0]))
            {
                Held[rule[0]] = new Dictionary<string, XmlElement>();
            }
            Dictionary<string, XmlElement> records = Held[rule[0]];
            if (rule[1] == "query")
            {
                HashSet<string> values = new HashSet<string>(doc.SelectNodes("//*[starts-with(local-name(),'queryByParameter')]//@extension").Cast<XmlAttribute>()
                    .Select(a => a.Value.Trim()).Where(v => v != ""));
                List<XmlElement> found = records.Where(r => values.Contains(r.Key)).Select(r => r.Value).ToList();
                XmlNode query = doc.SelectSingleNode("//*[starts-with(local-name(),'queryByParameter')]");
                return Ack(messageId, "AA", found.Count == 0 ? "没有符合条件的" + rule[0] : "查询成功", found, query);
            }
            string key = Id(Find(doc, rule[2]));
            if (key == "")
            {
                return Ack(messageId, "AE", "消息中没有" + rule[0] + "标识（" + rule[2] + "）", null);
            }
            if (rule[1] == "add" && records.ContainsKey(key))
            {
                return Ack(messageId, "AE", rule[0] + key + "已存在", null);
            }
            if (rule[1] != "add" && !records.ContainsKey(key))
            {
                return Ack(messageId, "AE", rule[0] + key + "不存在", null);
            }
            if (rule[1] == "merge")
            {
                string old = Id(Find(doc, rule[3]));
                if (!records.Remove(old))
                {
                    return Ack(messageId, "AE", "被合并的" + rule[0] + old + "不存在", null);
                }
                return Ack(messageId, "AA", rule[0] + old + "已合并到" + key, null);
            }
            if (rule[0] == "文档")
            {
                try
                {
                    Convert.FromBase64String(doc.SelectSingleNode("//*[local-name()='Content']").InnerText);
                }
                catch (Exception)
                {
                    return Ack(messageId, "AE", "文档内容不是Base64编码", null);
                }
            }
            records[key] = doc.DocumentElement;
            return Ack(messageId, "AA", rule[0] + key + (rule[1] == "add" ? "已登记" : "已修改"), null);
        }

        /// <summary>
        /// 按本地诊断编码（去掉末尾的 0 和点后再比）或名称找 ICD-10 诊断
        /// </summary>
        public static string FindResDiagnosis(JArray icd10, string code, string name, string type)
        {
            string local = code.Trim().ToUpper();
            JToken hit = type != "1" ? null
                : icd10.FirstOrDefault(d => (string)d["code"] == local)
                ?? icd10.FirstOrDefault(d => local != "" && (string)d["code"] == local.TrimEnd('0').TrimEnd('.'))
                ?? icd10.FirstOrDefault(d => name.Trim() != "" && (string)d["name"] == name.Trim());
            return "<result><code>" + SecurityElement.Escape(hit == null ? "" : (string)hit["code"]) + "</code><name>"
                + SecurityElement.Escape(hit == null ? "失败" : (string)hit["name"]) + "</name></result>";
        }

        /// <summary>
        /// 路径 a/b/c：名为 a 的元素下的 b 下的 c（不计命名空间）
        /// </summary>
        private static XmlElement Find(XmlDocument doc, string path)
        {
            return (XmlElement)doc.SelectSingleNode("//" + string.Join("/", path.Split('/').Select(p => "*[local-name()='" + p + "']")));
        }

        /// <summary>
        /// 标识元素的 extension（或其 item 子元素的 extension）
        /// </summary>
        private static string Id(XmlElement id)
        {
            if (id == null)
            {
                return "";
            }
            XmlElement item = id.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "item");
            return (item ?? id).GetAttribute("extension").Trim();
        }

        /// <summary>
        /// 确认消息；查询时带上找到的记录和原查询条件
        /// </summary>
        private static string Ack(string messageId, string typeCode, string text, List<XmlElement> found, XmlNode query = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<MCCI_IN000002UV01 ITSVersion=\"XML_1.0\" xmlns=\"urn:hl7-org:v3\">");
            sb.AppendFormat("<id root=\"2.16.156.10011.0\" extension=\"{0}\"/><creationTime value=\"{1:yyyyMMddHHmmss}\"/>", Guid.NewGuid(), DateTime.Now);
            sb.Append("<interactionId root=\"2.16.840.1.113883.1.6\" extension=\"MCCI_IN000002UV01\"/><processingCode code=\"P\"/><processingModeCode code=\"T\"/><acceptAckCode code=\"NE\"/>");
            sb.AppendFormat("<acknowledgement typeCode=\"{0}\"><targetMessage><id root=\"2.16.156.10011.0\" extension=\"{1}\"/></targetMessage>", typeCode, SecurityElement.Escape(messageId));
            sb.AppendFormat("<acknowledgementDetail><text>{0}</text></acknowledgementDetail></acknowledgement>", SecurityElement.Escape(text));
            if (found != null)
            {
                sb.AppendFormat("<controlActProcess classCode=\"CACT\" moodCode=\"EVN\"><queryAck><queryResponseCode code=\"{0}\"/><resultTotalQuantity value=\"{1}\"/></queryAck>",
                    found.Count == 0 ? "NF" : "OK", found.Count);
                foreach (XmlElement record in found)
                {
                    sb.Append("<subject typeCode=\"SUBJ\">").Append(record.OuterXml).Append("</subject>");
                }
                sb.Append(query == null ? "" : query.OuterXml);
                sb.Append("</controlActProcess>");
            }
            sb.Append("</MCCI_IN000002UV01>");
            return sb.ToString();
        }

        private static string Wsdl(Uri url, string operation, params string[] parameters)
        {
            string service = Path.GetFileNameWithoutExtension(url.AbsolutePath);
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<wsdl:definitions xmlns:wsdl=\"http://schemas.xmlsoap.org/wsdl/\" xmlns:soap=\"http://schemas.xmlsoap.org/wsdl/soap/\" xmlns:s=\"http://www.w3.org/2001/XMLSchema\" xmlns:tns=\"{0}\" targetNamespace=\"{0}\">", Ns);
            sb.AppendFormat("<wsdl:types><s:schema elementFormDefault=\"qualified\" targetNamespace=\"{0}\"><s:element name=\"{1}\"><s:complexType><s:sequence>", Ns, operation);
            foreach (string p in parameters)
            {
                sb.AppendFormat("<s:element minOccurs=\"0\" maxOccurs=\"1\" name=\"{0}\" type=\"s:string\"/>", p);
            }
            sb.AppendFormat("</s:sequence></s:complexType></s:element><s:element name=\"{0}Response\"><s:complexType><s:sequence><s:element minOccurs=\"0\" maxOccurs=\"1\" name=\"{0}Result\" type=\"s:string\"/></s:sequence></s:complexType></s:element></s:schema></wsdl:types>", operation);
            sb.AppendFormat("<wsdl:message name=\"{0}SoapIn\"><wsdl:part name=\"parameters\" element=\"tns:{0}\"/></wsdl:message><wsdl:message name=\"{0}SoapOut\"><wsdl:part name=\"parameters\" element=\"tns:{0}Response\"/></wsdl:message>", operation);
            sb.AppendFormat("<wsdl:portType name=\"{0}Soap\"><wsdl:operation name=\"{1}\"><wsdl:input message=\"tns:{1}SoapIn\"/><wsdl:output message=\"tns:{1}SoapOut\"/></wsdl:operation></wsdl:portType>", service, operation);
            sb.AppendFormat("<wsdl:binding name=\"{0}Soap\" type=\"tns:{0}Soap\"><soap:binding transport=\"http://schemas.xmlsoap.org/soap/http\"/><wsdl:operation name=\"{1}\"><soap:operation soapAction=\"{2}{1}\" style=\"document\"/>", service, operation, Ns);
            sb.Append("<wsdl:input><soap:body use=\"literal\"/></wsdl:input><wsdl:output><soap:body use=\"literal\"/></wsdl:output></wsdl:operation></wsdl:binding>");
            sb.AppendFormat("<wsdl:service name=\"{0}\"><wsdl:port name=\"{0}Soap\" binding=\"tns:{0}Soap\"><soap:address location=\"{1}\"/></wsdl:port></wsdl:service></wsdl:definitions>", service, url.GetLeftPart(UriPartial.Path));
            return sb.ToString();
        }
    }
}
