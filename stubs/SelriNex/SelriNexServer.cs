// 替代程序：预约挂号平台（ConfigIn SelriNex/SelriNexURL 所指，http://127.0.0.1:8805/SelriNex/）。真平台无法取得；
// 本程序持有 selrinex.json 中的平台账户与各医院的排班（余号），收到的预约记在内存中。
// 请求 POST 到 /SelriNex/<方法>，正文为参数的 JSON；应答 {code, msg, data}，code 0 成功、1 失败（msg 为原因）：
//   GetLicense                  账户、密码相符时发许可号；其余方法都要有效的许可号（且机构代码相同）
//   GetDocInfoAndSchedulingInfo 医院（专科、医生姓名）的医生及其排班，sfyy 为 1 时只要有余号的
//   Appointment / AppointmentNotOwer  为账户本人 / 所给的他人预约排班，余号减一；无余号时 count 为 0
//   GetAppointmentInfoOwer / GetAppointmentInfoNotOwer  按医院与就诊日期、状态 / 姓名、证件、卡号查收到的预约
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.SelriNex
{
    public static class SelriNexServer
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<string, JObject> licenses = new Dictionary<string, JObject>();
        private static readonly JArray appointments = new JArray();
        private static JObject data;

        public static void Start()
        {
            data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SelriNex", "selrinex.json")));
            Program.Listen("http://127.0.0.1:8805/SelriNex/", (request, body) => Handle(request.Url.AbsolutePath.TrimEnd('/').Split('/').Last(), body));
        }

        public static string Handle(string method, string body)
        {
            lock (sync)
            {
                try
                {
                    JObject args = JObject.Parse(body);
                    JObject account = null;
                    if (method != "GetLicense")
                    {
                        string license = S(args, "license");
                        if (!licenses.TryGetValue(license, out account) || S(account, "jgdm") != S(args, "jgdm"))
                        {
                            return Answer(1, "许可号无效", null);
                        }
                    }
                    switch (method)
                    {
                        case "GetLicense":
                            return GetLicense(args);
                        case "GetDocInfoAndSchedulingInfo":
                            return Doctors(args);
                        case "Appointment":
                            return Book(args, account, account);
                        case "AppointmentNotOwer":
                            return Book(args, account, new JObject { ["appointerName"] = args["xm"], ["sex"] = args["xb"], ["birthday"] = args["csrq"],
                                ["cardType"] = args["klx"], ["cardNo"] = args["kh"], ["certificateType"] = args["zjlx"], ["certificateNo"] = args["zjhm"],
                                ["tel"] = args["lxdh"], ["phone"] = args["sjhm"] });
                        case "GetAppointmentInfoOwer":
                            return Found(a => S(a, "yydm") == S(args, "yydm") && (S(args, "bespsdt") == "" || string.CompareOrdinal(S(a, "appointmentDate"), S(args, "bespsdt")) >= 0)
                                && (S(args, "bespedt") == "" || string.CompareOrdinal(S(a, "appointmentDate"), S(args, "bespedt")) <= 0) && S(a, "stat") == S(args, "stat"));
                        case "GetAppointmentInfoNotOwer":
                            return Found(a => S(a, "yydm") == S(args, "yydm") && Match(a, "appointerName", args, "xm") && Match(a, "certificateNo", args, "sfz")
                                && Match(a, "cardType", args, "klx") && Match(a, "cardNo", args, "kh") && Match(a, "socialSecurityNo", args, "sbbh"));
                        default:
                            return Answer(1, "没有方法 " + method, null);
                    }
                }
                catch (JsonReaderException ex)
                {
                    return Answer(1, "请求不是 JSON：" + ex.Message, null);
                }
            }
        }

        private static string GetLicense(JObject args)
        {
            JObject account = data["accounts"].Cast<JObject>().FirstOrDefault(a => new[] { "jgdm", "zhlx", "zhm", "mm" }.All(k => S(a, k) == S(args, k)));
            if (account == null)
            {
                return Answer(1, "账户或密码错误", null);
            }
            string license = Guid.NewGuid().ToString("N");
            licenses[license] = account;
            return Answer(0, "", new JObject { ["license"] = license });
        }

        private static string Doctors(JObject args)
        {
            JArray doctors = new JArray(data["schedules"].Cast<JObject>()
                .Where(s => S(s, "yydm") == S(args, "yydm") && Match(s, "zkdm", args, "zkdm") && Match(s, "docName", args, "ysxm")
                    && (S(args, "sfyy") != "1" || (int)s["remain"] > 0))
                .GroupBy(s => S(s, "userSysId"))
                .Select(g => new JObject { ["userSysId"] = g.Key, ["deptId"] = g.First()["deptId"], ["docName"] = g.First()["docName"], ["schedulingInfos"] = new JArray(g) }));
            return Answer(0, "", new JObject { ["count"] = doctors.Count, ["infoList"] = doctors });
        }

        /// <summary>
        /// 预约排班 pbid：person 为就诊人，booker 为预约的账户
        /// </summary>
        private static string Book(JObject args, JObject booker, JObject person)
        {
            JObject schedule = data["schedules"].Cast<JObject>().FirstOrDefault(s => S(s, "pbid") == S(args, "pbid"));
            if (schedule == null)
            {
                return Answer(1, "排班不存在", null);
            }
            JArray booked = new JArray();
            if ((int)schedule["remain"] > 0)
            {
                schedule["remain"] = (int)schedule["remain"] - 1;
                JObject appointment = new JObject { ["appointmentId"] = "YY" + (appointments.Count + 1).ToString("00000"), ["stat"] = "0",
                    ["appointmentSource"] = booker["jgdm"], ["zhm"] = booker["zhm"], ["docId"] = schedule["userSysId"] };
                foreach (string key in new[] { "pbid", "yydm", "deptId", "appointmentDate", "startTime", "endTime" })
                {
                    appointment[key] = schedule[key];
                }
                foreach (string key in new[] { "appointerName", "sex", "birthday", "cardType", "cardNo", "certificateType", "certificateNo", "phone", "tel" })
                {
                    appointment[key] = person[key];
                }
                appointments.Add(appointment);
                booked.Add(appointment);
            }
            return Answer(0, "", new JObject { ["count"] = booked.Count, ["infoList"] = booked });
        }

        private static string Found(Func<JObject, bool> match)
        {
            JArray found = new JArray(appointments.Cast<JObject>().Where(match));
            return Answer(0, "", new JObject { ["count"] = found.Count, ["infoList"] = found });
        }

        /// <summary>
        /// 参数为空时不限，否则与记录的字段相等
        /// </summary>
        private static bool Match(JObject record, string field, JObject args, string arg)
        {
            return S(args, arg) == "" || S(record, field) == S(args, arg);
        }

        private static string S(JObject o, string key)
        {
            return o[key] == null ? "" : o[key].ToString();
        }

        private static string Answer(int code, string msg, JObject result)
        {
            return new JObject { ["code"] = code, ["msg"] = msg, ["data"] = result }.ToString(Formatting.None);
        }
    }
}
