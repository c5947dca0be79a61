// 替代程序：移动平台（CybeNix，百灵）的消息推送接口（ConfigMZSK CybeNixChargeInfo/PushMessageUrl 所指，http://127.0.0.1:8812/CybeNix/）。
// 真平台无法取得；本程序收下推给患者的消息（PushMessage），按患者保存，可再查出（Messages）。
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.CybeNix
{
    public static class CybeNixServer
    {
        private static readonly List<JObject> messages = new List<JObject>();

        public static void Start()
        {
            Program.Listen("http://127.0.0.1:8812/CybeNix/", (request, body) => request.Url.AbsolutePath.EndsWith("/Messages") ? Messages(body) : Push(body));
        }

        /// <summary>
        /// 推送：须有患者（outPatId）与消息内容（data.title）；收下后回消息序号
        /// </summary>
        public static string Push(string body)
        {
            JObject message;
            try
            {
                message = JObject.Parse(body);
            }
            catch (JsonReaderException ex)
            {
                return new JObject { ["code"] = 1, ["msg"] = "请求不是 JSON：" + ex.Message }.ToString(Formatting.None);
            }
            if (string.IsNullOrEmpty((string)message["outPatId"]) || message["data"] == null || string.IsNullOrEmpty((string)message["data"]["title"]))
            {
                return new JObject { ["code"] = 1, ["msg"] = "缺少患者或消息内容" }.ToString(Formatting.None);
            }
            lock (messages)
            {
                messages.Add(message);
                return new JObject { ["code"] = 0, ["msg"] = "", ["messageId"] = messages.Count }.ToString(Formatting.None);
            }
        }

        /// <summary>
        /// 查询：{"outPatId": …} 的全部消息
        /// </summary>
        public static string Messages(string body)
        {
            string outPatId = (string)JObject.Parse(body)["outPatId"];
            lock (messages)
            {
                JArray found = new JArray(messages.Where(m => (string)m["outPatId"] == outPatId));
                return new JObject { ["code"] = 0, ["msg"] = "", ["count"] = found.Count, ["data"] = found }.ToString(Formatting.None);
            }
        }
    }
}
