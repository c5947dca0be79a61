// 替代程序：移动医生端（网医）接口（ConfigHsz MobileDoctorWebService/WebServiceUrl 与 WebServiceUrlNew 所指，http://127.0.0.1:8827/MobileDoctor/）。
// 真平台无法取得；本程序收下护士站推来的出院医嘱消息（SendDataToYx：须有消息类型，每条须有 patInHosId）与医嘱打回通知
// （BackDocOrderMessage：每项为 组号|状态|医生|科室|入院ID），按入院ID保存，可再查出（Messages）。
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.MobileDoctor
{
    public static class MobileDoctorServer
    {
        private static readonly List<JObject> messages = new List<JObject>();

        public static void Start()
        {
            Program.Listen("http://127.0.0.1:8827/MobileDoctor/", (request, body) =>
                request.Url.AbsolutePath.EndsWith("/SendDataToYx") ? SendDataToYx(body)
                : request.Url.AbsolutePath.EndsWith("/BackDocOrderMessage") ? BackDocOrder(body) : Messages(body));
        }

        /// <summary>
        /// {"RequestType", "RequestParam": [{…, "patInHosId"}]}：各条存为该类型的消息
        /// </summary>
        public static string SendDataToYx(string body)
        {
            JObject data = JObject.Parse(body);
            JArray items = data["RequestParam"] as JArray;
            if (string.IsNullOrEmpty((string)data["RequestType"]) || items == null || items.Count == 0
                || items.Any(i => string.IsNullOrEmpty((string)i["patInHosId"])))
            {
                return Answer(false, "缺少消息类型或患者");
            }
            lock (messages)
            {
                messages.AddRange(items.Select(i => new JObject { ["type"] = data["RequestType"], ["patInHosId"] = i["patInHosId"], ["content"] = i }));
            }
            return Answer(true, "");
        }

        /// <summary>
        /// {"method", "data": ["组号|状态|医生|科室|入院ID", …]}：每项存为给开单医生的打回通知
        /// </summary>
        public static string BackDocOrder(string body)
        {
            JArray items = JObject.Parse(body)["data"] as JArray;
            List<string[]> orders = items == null ? new List<string[]>() : items.Select(i => ((string)i ?? "").Split('|')).ToList();
            if (orders.Count == 0 || orders.Any(o => o.Length != 5))
            {
                return Answer(false, "打回的医嘱不对");
            }
            lock (messages)
            {
                messages.AddRange(orders.Select(o => new JObject { ["type"] = "BackDocOrder", ["patInHosId"] = o[4], ["orderMainId"] = o[0], ["docId"] = o[2] }));
            }
            return Answer(true, "");
        }

        /// <summary>
        /// {"patInHosId"}：收到的该患者的全部消息
        /// </summary>
        public static string Messages(string body)
        {
            string patInHosId = (string)JObject.Parse(body)["patInHosId"];
            lock (messages)
            {
                return new JArray(messages.Where(m => (string)m["patInHosId"] == patInHosId)).ToString(Formatting.None);
            }
        }

        private static string Answer(bool success, string msg)
        {
            return new JObject { ["success"] = success, ["msg"] = msg }.ToString(Formatting.None);
        }
    }
}
