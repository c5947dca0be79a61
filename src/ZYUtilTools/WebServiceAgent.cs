/*
 * Calls a SOAP 1.1 service without a generated proxy. Each Invoke call downloads url?wsdl, finds
 * the schema element named after the method, and uses it to get the parameter names, with the
 * target namespace taken from the WSDL root. It then posts an envelope built from the arguments
 * and returns the text of the element named after the method plus Result, or an empty string if
 * there is none. A fault in the reply is raised as an Exception that carries the fault text.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace ZYUtilTools
{
    /// <summary>
    /// 动态调用 Web 服务：从 url?wsdl 取方法的 soapAction、命名空间和参数名，以 SOAP 1.1 调用，返回结果元素的文本
    /// </summary>
    public class WebServiceAgent
    {
        private const string Wsdl = "http://schemas.xmlsoap.org/wsdl/";
        private const string Xsd = "http://www.w3.org/2001/XMLSchema";
        private readonly string url;

        public WebServiceAgent(string url)
        {
            this.url = url;
        }

        public object Invoke(string methodName, object[] args)
        {
            XmlDocument wsdl = new XmlDocument();
            // With no resolver, DTDs and external entities named in the WSDL are not fetched.
            wsdl.XmlResolver = null;
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                wsdl.LoadXml(client.DownloadString(url + "?wsdl"));
            }
            string ns = wsdl.DocumentElement.GetAttribute("targetNamespace");
            // The first schema element with the method's name is taken as the request wrapper; the
            // elements nested in it, in document order, give the parameter names.
            XmlElement method = wsdl.GetElementsByTagName("element", Xsd).Cast<XmlElement>()
                .FirstOrDefault(e => e.GetAttribute("name") == methodName);
            if (method == null)
            {
                throw new Exception("服务 " + url + " 没有方法 " + methodName);
            }
            string[] names = method.GetElementsByTagName("element", Xsd).Cast<XmlElement>().Select(e => e.GetAttribute("name")).ToArray();
            XmlElement operation = wsdl.GetElementsByTagName("operation", Wsdl).Cast<XmlElement>()
                .Where(e => e.GetAttribute("name") == methodName)
                .SelectMany(e => e.ChildNodes.OfType<XmlElement>()).FirstOrDefault(e => e.LocalName == "operation" && e.HasAttribute("soapAction"));
            // If no binding operation gives a soapAction, the namespace plus the method name is
            // used, so "urn:calc/" and "Add" give "urn:calc/Add".
            string soapAction = operation == null ? ns.TrimEnd('/') + "/" + methodName : operation.GetAttribute("soapAction");

            StringBuilder body = new StringBuilder();
            body.Append("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>");
            body.AppendFormat("<{0} xmlns=\"{1}\">", methodName, ns);
            // Arguments are matched to names by position, and only as many as both lists allow are
            // sent.
            for (int i = 0; i < names.Length && i < args.Length; i++)
            {
                // A null argument becomes an empty element.
                body.AppendFormat("<{0}>{1}</{0}>", names[i], SecurityElement.Escape(Convert.ToString(args[i])));
            }
            body.AppendFormat("</{0}></soap:Body></soap:Envelope>", methodName);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers.Add("SOAPAction", "\"" + soapAction + "\"");
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
            using (Stream s = request.GetRequestStream())
            {
                s.Write(bytes, 0, bytes.Length);
            }
            string answer;
            try
            {
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    answer = reader.ReadToEnd();
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // An HTTP error that still has a response body is read like a normal reply, so its
                // fault can be reported below.
                using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                {
                    answer = reader.ReadToEnd();
                }
            }
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(answer);
            XmlElement fault = doc.GetElementsByTagName("faultstring").Cast<XmlElement>().FirstOrDefault();
            if (fault != null)
            {
                throw new Exception(fault.InnerText);
            }
            // The result element must be in the service namespace, while the fault above is
            // matched in any namespace.
            XmlElement result = doc.GetElementsByTagName(methodName + "Result", ns).Cast<XmlElement>().FirstOrDefault();
            return result == null ? string.Empty : result.InnerText;
        }
    }
}
