// 替代程序：体检系统的收费状态接口（ConfigMZSK PhysicalExam/ChargeStatusURL 所指，http://127.0.0.1:8811/Physical/）。真系统无法取得；
// 本程序持有 physical.json 中各患者（院区、门诊患者ID）登记的体检组合项目及其收费状态。
// POST 到 /Physical/ModiChargeStatus，正文为 <root><outPatId/><hosCode/><operatorId/><combs><comb><personCombId/><payPrimary/></comb>…</combs></root>：
// 各组合项目都是该患者在该院区登记的时置为已收费、记下收费明细ID，应答 <root><result>1</result><msg/></root>；
// 有不认识的组合项目时一个也不改，应答 result 0 与原因。
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs.Physical
{
    public static class PhysicalServer
    {
        private static readonly object sync = new object();
        private static JArray combs;

        public static void Start()
        {
            combs = JArray.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Physical", "physical.json")));
            Program.Listen("http://127.0.0.1:8811/Physical/", (request, body) => Handle(body));
        }

        public static string Handle(string body)
        {
            lock (sync)
            {
                XElement root = XElement.Parse(body);
                string outPatId = (string)root.Element("outPatId");
                string hosCode = (string)root.Element("hosCode");
                var items = root.Element("combs").Elements("comb").Select(c => new { Id = (string)c.Element("personCombId"), Pay = (string)c.Element("payPrimary") }).ToList();
                foreach (var item in items)
                {
                    if (!combs.Any(c => (string)c["personCombId"] == item.Id && (string)c["outPatId"] == outPatId && (string)c["hosCode"] == hosCode))
                    {
                        return new XElement("root", new XElement("result", "0"), new XElement("msg", "体检组合项目" + item.Id + "不是该患者登记的")).ToString();
                    }
                }
                foreach (var item in items)
                {
                    combs.First(c => (string)c["personCombId"] == item.Id)["payPrimary"] = item.Pay;
                }
                return new XElement("root", new XElement("result", "1"), new XElement("msg", "")).ToString();
            }
        }
    }
}
