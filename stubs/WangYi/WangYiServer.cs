// 替代程序：网医患者服务平台的护士站消息推送接口（ConfigHsz ExchangeDateWangYiForHSZ/PushMessageUrlForHsz 所指，http://127.0.0.1:8810/WangYi/）。
// 真平台无法取得；本程序收下推给患者的消息（PushMessage：院区编码、卡号、标题、内容都须有），按卡号保存，可再查出（Messages）。
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.WangYi
{
    public static class WangYiServer
    {
        private static readonly List<JObject> messages = new List<JObject>();

        public static void Start()
        {
            Program.Listen("http://127.0.0.1:8810/WangYi/", (request, body) => request.Url.AbsolutePath.EndsWith("/Messages") ? Messages(body) : Push(body));
        }

        /// <summary>
        /// 推送：应答 {"success":…,"msg":…}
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
                return Answer(false, "请求不是 JSON：" + ex.Message);
            }
            string missing = new[] { "hospitalCode", "hisCardNo", "title", "content" }.FirstOrDefault(k => string.IsNullOrEmpty((string)message[k]));
            if (missing != null)
            {
                return Answer(false, "缺少 " + missing);
            }
            lock (messages)
            {
                messages.Add(message);
            }
            return Answer(true, "");
        }

        /// <summary>
        /// 查询：{"hisCardNo": …} 收到的全部消息
        /// </summary>
        public static string Messages(string body)
        {
            string cardNo = (string)JObject.Parse(body)["hisCardNo"];
            lock (messages)
            {
                return new JArray(messages.Where(m => (string)m["hisCardNo"] == cardNo)).ToString(Formatting.None);
            }
        }

        private static string Answer(bool success, string msg)
        {
            return new JObject { ["success"] = success, ["msg"] = msg }.ToString(Formatting.None);
        }
    }
}
