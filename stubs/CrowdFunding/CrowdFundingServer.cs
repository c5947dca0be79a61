// 替代程序：公益众筹平台（ConfigIn CharitableCrowdRaising/CrowdFundingURL 所指，http://127.0.0.1:8801/CrowdFunding/）。
// 真平台无法取得；本程序持有 projects.json 中的众筹项目，按请求 JSON 中给出的各字段筛选并返回。
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.CrowdFunding
{
    public static class CrowdFundingServer
    {
        public static void Start()
        {
            JArray projects = JArray.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CrowdFunding", "projects.json")));
            Program.Listen("http://127.0.0.1:8801/CrowdFunding/", (request, body) => Query(projects, body));
        }

        /// <summary>
        /// 请求为 JSON 对象；每个非空字段都须与项目的同名字段相等
        /// </summary>
        public static string Query(JArray projects, string body)
        {
            JObject query;
            try
            {
                query = JObject.Parse(body);
            }
            catch (JsonReaderException ex)
            {
                return new JObject { ["code"] = 1, ["msg"] = "请求不是 JSON：" + ex.Message }.ToString(Formatting.None);
            }
            JArray found = new JArray(projects.Where(p => query.Properties()
                .Where(q => q.Value.ToString() != "")
                .All(q => p[q.Name] != null && p[q.Name].ToString() == q.Value.ToString())));
            return new JObject { ["code"] = 0, ["msg"] = "", ["count"] = found.Count, ["data"] = found }.ToString(Formatting.None);
        }
    }
}
