// 替代程序：智慧药房的发票接收接口（ConfigMZSK SelriNexPrintInvoiceConfig/SmartPharmacyUrl 所指，http://127.0.0.1:8819/SmartPharmacy/Invoice）。
// 真系统无法取得；本程序收下结算后报来的发票（JSON {hospitalId, operatorId, invoices:[{invoiceId, outPatId, details:[…]}]}），按发票ID记在内存中。
// 应答 {code, msg, count}：code 0 收下；发票没有明细或已报过时一张也不收，code 1，msg 为原因。
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.SmartPharmacy
{
    public static class SmartPharmacyServer
    {
        private static readonly Dictionary<string, JObject> invoices = new Dictionary<string, JObject>();

        public static void Start()
        {
            Program.Listen("http://127.0.0.1:8819/SmartPharmacy/", (request, body) => Receive(body));
        }

        public static string Receive(string body)
        {
            lock (invoices)
            {
                JObject answer = new JObject { ["code"] = 1, ["count"] = 0 };
                List<JObject> received;
                try
                {
                    received = ((JArray)JObject.Parse(body)["invoices"]).Cast<JObject>().ToList();
                }
                catch (JsonException ex)
                {
                    answer["msg"] = "请求不是发票的 JSON：" + ex.Message;
                    return answer.ToString(Formatting.None);
                }
                JObject bad = received.FirstOrDefault(i => !(i["details"] is JArray) || !i["details"].Any() || invoices.ContainsKey((string)i["invoiceId"]));
                if (received.Count == 0 || bad != null)
                {
                    answer["msg"] = bad == null ? "没有发票" : "发票" + (string)bad["invoiceId"] + "没有明细或已报过";
                    return answer.ToString(Formatting.None);
                }
                foreach (JObject invoice in received)
                {
                    invoices[(string)invoice["invoiceId"]] = invoice;
                }
                answer["code"] = 0;
                answer["msg"] = "";
                answer["count"] = received.Count;
                return answer.ToString(Formatting.None);
            }
        }
    }
}
