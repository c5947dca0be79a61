// 替代程序：检验系统（LIS）接口（ConfigHsz LisServiceConfig/LisServiceUrl 所指，http://127.0.0.1:8810/Lis/）。
// 真系统无法取得；本程序持有 lis.json 中各住院患者的检验条码（是否已上机），CheckPatLisBarcode 答出患者未上机的项目；
// UpdateHisPatient 收下 HIS 同步来的患者信息，按入院ID保存最新的一份，可再查出（Patients）。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Lis
{
    public static class LisServer
    {
        private static readonly Dictionary<string, JObject> patients = new Dictionary<string, JObject>();

        public static void Start()
        {
            JArray barcodes = JArray.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lis", "lis.json")));
            Program.Listen("http://127.0.0.1:8810/Lis/", (request, body) =>
                request.Url.AbsolutePath.EndsWith("/CheckPatLisBarcode") ? Check(barcodes, body)
                : request.Url.AbsolutePath.EndsWith("/UpdateHisPatient") ? Update(body) : Patient(body));
        }

        /// <summary>
        /// {"patInHosId","hospitalId"}：没有未上机的条码时 IsSuccess 为 "true"，否则为 "false"，Msg 为这些项目
        /// </summary>
        public static string Check(JArray barcodes, string body)
        {
            JObject query = JObject.Parse(body);
            JArray pending = new JArray(barcodes.Where(b => (string)b["patInHosId"] == (string)query["patInHosId"]
                && (string)b["hospitalId"] == (string)query["hospitalId"] && !(bool)b["onMachine"])
                .Select(b => new JObject { ["CHARGE_NAME"] = b["CHARGE_NAME"] }));
            return new JObject { ["IsSuccess"] = pending.Count == 0 ? "true" : "false", ["Msg"] = pending }.ToString(Formatting.None);
        }

        /// <summary>
        /// 保存同步来的患者信息（须有 patInHosId）
        /// </summary>
        public static string Update(string body)
        {
            JObject patient = JObject.Parse(body);
            if (string.IsNullOrEmpty((string)patient["patInHosId"]))
            {
                return new JObject { ["IsSuccess"] = "false", ["Msg"] = "缺少 patInHosId" }.ToString(Formatting.None);
            }
            lock (patients)
            {
                patients[(string)patient["patInHosId"]] = patient;
            }
            return new JObject { ["IsSuccess"] = "true", ["Msg"] = "" }.ToString(Formatting.None);
        }

        /// <summary>
        /// {"patInHosId"}：最近同步来的该患者信息，没有时为 {}
        /// </summary>
        public static string Patient(string body)
        {
            lock (patients)
            {
                JObject patient;
                return patients.TryGetValue((string)JObject.Parse(body)["patInHosId"] ?? "", out patient) ? patient.ToString(Formatting.None) : "{}";
            }
        }
    }
}
