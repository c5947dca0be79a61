// 替代程序：远程会诊/转诊平台的消息接口（ConfigIn UrlWebServiceForRemoteConsultation/ZZMessageUrl 所指，
// http://127.0.0.1:8807/RemoteConsultation/Message）。真平台无法取得；本程序持有 messages.json 中平台推给各医院科室的
// 会诊、转诊申请消息，按请求 JSON 的 id 找出消息，由申请的医院、医生、患者、时间与类型拼出标题与正文后返回。
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.RemoteConsultation
{
    public static class RemoteConsultationServer
    {
        public static void Start()
        {
            JArray messages = JArray.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RemoteConsultation", "messages.json")));
            Program.Listen("http://127.0.0.1:8807/RemoteConsultation/", (request, body) => Message(messages, body));
        }

        /// <summary>
        /// 请求 {"id":"消息ID"}；应答该消息的申请内容及 messageTitle、messageContent，找不到时 code 为 1
        /// </summary>
        public static string Message(JArray messages, string body)
        {
            string id;
            try
            {
                id = (string)JObject.Parse(body)["id"];
            }
            catch (JsonReaderException ex)
            {
                return Error("请求不是 JSON：" + ex.Message);
            }
            JObject message = messages.Cast<JObject>().FirstOrDefault(m => (string)m["id"] == id);
            if (message == null)
            {
                return Error("没有消息 " + id);
            }
            JObject answer = (JObject)message.DeepClone();
            string kind = (int)message["reqType"] == 2 ? "转诊" : "会诊";
            answer["code"] = 0;
            answer["messageTitle"] = "远程" + kind + "申请";
            answer["messageContent"] = (string)message["formHosName"] + (string)message["formDocName"] + "于" + ((DateTime)message["applyDate"]).ToString("yyyy-MM-dd HH:mm")
                + "申请为患者" + (string)message["patName"] + "远程" + kind + "，申请单号" + (string)message["mtcApplyId"];
            return answer.ToString(Formatting.None);
        }

        private static string Error(string msg)
        {
            return new JObject { ["code"] = 1, ["msg"] = msg }.ToString(Formatting.None);
        }
    }
}
