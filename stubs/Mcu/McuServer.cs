// 替代程序：医疗社区（医共体）平台（ConfigDrug MedicalCommunity/McuServerIp 所指，http://127.0.0.1:8822/）。真平台无法取得；
// 本程序持有 mcu.json 中的成员机构代码与平台上各药库调拨申请单（applyMainId）的状态。
// 请求 POST 到平台地址，正文 {"module", "type", "SYS_IDENT_ID", "ORG_ID", "hospitalId", "USER_ID", "params", "listData"}，应答 {success, errMsg}：
//   updateAppPlanData/update  院区出库记账后回传：机构代码须为成员机构，申请单须在平台上且待出库；申请单改为已出库，记下出库的院区与操作员
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Mcu
{
    public static class McuServer
    {
        private static readonly object sync = new object();
        private static JObject data;

        public static void Start()
        {
            data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mcu", "mcu.json")));
            Program.Listen("http://127.0.0.1:8822/", (request, body) => Handle(body));
        }

        public static string Handle(string body)
        {
            lock (sync)
            {
                JObject args;
                try
                {
                    args = JObject.Parse(body);
                }
                catch (JsonReaderException ex)
                {
                    return Answer(false, "请求不是 JSON：" + ex.Message);
                }
                if ((string)args["module"] != "updateAppPlanData" || (string)args["type"] != "update")
                {
                    return Answer(false, "不支持的模块：" + args["module"] + "/" + args["type"]);
                }
                if (!data["orgs"].Any(o => (string)o == (string)args["SYS_IDENT_ID"]))
                {
                    return Answer(false, "机构代码 " + args["SYS_IDENT_ID"] + " 不是平台的成员机构");
                }
                string applyMainId = (string)args["params"]?["applyMainId"];
                JToken plan = data["plans"].FirstOrDefault(p => (string)p["applyMainId"] == applyMainId);
                if (plan == null)
                {
                    return Answer(false, "平台上没有申请单 " + applyMainId);
                }
                if ((string)plan["status"] != "待出库")
                {
                    return Answer(false, "申请单 " + applyMainId + " " + plan["status"]);
                }
                plan["status"] = "已出库";
                plan["orgId"] = args["ORG_ID"];
                plan["userId"] = args["USER_ID"];
                return Answer(true, "");
            }
        }

        private static string Answer(bool success, string errMsg)
        {
            return new JObject { ["success"] = success, ["errMsg"] = errMsg }.ToString(Formatting.None);
        }
    }
}
