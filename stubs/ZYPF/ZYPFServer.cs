// 替代程序：电子病历的出院局部病历生成接口（ConfigHsz HszInterfaceConfig/ZYPFGenerationUrl 所指，http://127.0.0.1:8810/ZYPF/）。
// 真系统无法取得；本程序为每个请求（患者、操作员）记下一份生成的局部病历，应答该患者已生成的份数，可再查出（Records）。
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.ZYPF
{
    public static class ZYPFServer
    {
        private static readonly List<JObject> records = new List<JObject>();

        public static void Start()
        {
            Program.Listen("http://127.0.0.1:8810/ZYPF/", (request, body) => request.Url.AbsolutePath.EndsWith("/Records") ? Records(body) : Generate(body));
        }

        /// <summary>
        /// {"patInHosId","userSysId"}：都须有
        /// </summary>
        public static string Generate(string body)
        {
            JObject request = JObject.Parse(body);
            if (string.IsNullOrEmpty((string)request["patInHosId"]) || string.IsNullOrEmpty((string)request["userSysId"]))
            {
                return new JObject { ["success"] = false, ["msg"] = "缺少患者或操作员" }.ToString(Formatting.None);
            }
            lock (records)
            {
                records.Add(request);
                int count = records.Count(r => (string)r["patInHosId"] == (string)request["patInHosId"]);
                return new JObject { ["success"] = true, ["msg"] = "", ["count"] = count }.ToString(Formatting.None);
            }
        }

        /// <summary>
        /// {"patInHosId"}：为该患者生成的局部病历
        /// </summary>
        public static string Records(string body)
        {
            string patInHosId = (string)JObject.Parse(body)["patInHosId"];
            lock (records)
            {
                return new JArray(records.Where(r => (string)r["patInHosId"] == patInHosId)).ToString(Formatting.None);
            }
        }
    }
}
