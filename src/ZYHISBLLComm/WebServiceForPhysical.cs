/*
 * Builds an XML request by string concatenation and posts it to the configured exam system URL.
 * The request lists the patient, hospital and operator, and each exam combination with its charge
 * detail id. The XML reply is then checked: any /root/result other than 1 throws an exception
 * carrying /root/msg.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml;
using ZYHISModel;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 体检系统接口：门诊收款后回写体检组合项目的收费状态（地址 ConfigMZSK PhysicalExam/ChargeStatusURL）
    /// </summary>
    public class WebServiceForPhysical : AbstractBLL
    {
        public WebServiceForPhysical(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 把患者的体检组合项目（键为体检组合ID，值为收费明细ID）置为已收费；体检系统不认时抛出其原因
        /// </summary>
        public void ModiChargeStatusToPhysical(decimal outPatId, string hospitalId, string operatorId, IDictionary<string, string> combs)
        {
            StringBuilder paramData = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            paramData.Append("<outPatId>" + outPatId + "</outPatId><hosCode>" + hospitalId + "</hosCode><operatorId>" + operatorId + "</operatorId><combs>");
            // Each dictionary entry becomes one comb element, with the key as personCombId and the
            // value as payPrimary. An empty dictionary sends an empty combs element.
            foreach (KeyValuePair<string, string> comb in combs)
            {
                paramData.Append("<comb><personCombId>" + comb.Key + "</personCombId><payPrimary>" + comb.Value + "</payPrimary></comb>");
            }
            paramData.Append("</combs></root>");
            string answer;
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                answer = client.UploadString(ConfigMZSK.GetConfigValueForValue("PhysicalExam", "ChargeStatusURL"), paramData.ToString());
            }
            XmlDocument doc = new XmlDocument();
            // With no resolver set, external entities or DTDs named in the reply are not fetched.
            doc.XmlResolver = null;
            doc.LoadXml(answer);
            // A reply without /root/result makes SelectSingleNode return null, and reading
            // InnerText then throws.
            if (doc.SelectSingleNode("/root/result").InnerText != "1")
            {
                throw new Exception(doc.SelectSingleNode("/root/msg").InnerText);
            }
        }
    }
}
