/*
 * Client for the appointment platform. Each public method packs its arguments into a JObject under
 * the platform's short field names and passes it, with the method name, to Post. Post sends the
 * request, checks the reply code and deserialises the data part into the method's result type. The
 * base address is fixed at construction; a new WebClient is made for every call, and no other
 * state is kept.
 */
using System;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ZYHISBLLComm.ARS
{
    /// <summary>
    /// 预约挂号平台的客户端：每个方法把参数以 JSON 提交到 平台地址/方法名，
    /// 应答 {code, msg, data}，code 不为 0 时以 msg 抛出异常
    /// </summary>
    public class WebServiceForSelriNex
    {
        /// <summary>
        /// Base address of the platform. A trailing slash is removed before a method name is
        /// appended.
        /// </summary>
        private readonly string url;

        /// <summary>
        /// url 为 null 时取 ConfigIn 的 SelriNex/SelriNexURL
        /// </summary>
        public WebServiceForSelriNex(string url)
        {
            // Only null falls back to configuration; any other value, even an empty string, is
            // used as given.
            this.url = url ?? ConfigIn.GetConfigValueForValue("SelriNex", "SelriNexURL");
        }

        /// <summary>
        /// 以机构代码、账户类型、账户、密码取许可号
        /// </summary>
        public LicenseInfo GetLicense(string jgdm, string zhlx, string zhm, string mm, string param)
        {
            // The other methods each take a license argument; this call is the one that returns a
            // license.
            return Post<LicenseInfo>("GetLicense", new JObject { ["jgdm"] = jgdm, ["zhlx"] = zhlx, ["zhm"] = zhm, ["mm"] = mm, ["param"] = param });
        }

        /// <summary>
        /// 医院 yydm、专科 zkdm、医生姓名 ysxm（空为不限）的医生及排班；sfyy 为 "1" 时只要尚可预约的排班
        /// </summary>
        public DocInfoAndSchedulingInfos GetDocInfoAndSchedulingInfo(string license, string jgdm, string yydm, string zkdm, string ysxm, string sfyy, string paramSched)
        {
            // sfyy and the other filters are sent as strings exactly as given, with no checking
            // here.
            return Post<DocInfoAndSchedulingInfos>("GetDocInfoAndSchedulingInfo", new JObject { ["license"] = license, ["jgdm"] = jgdm, ["yydm"] = yydm,
                ["zkdm"] = zkdm, ["ysxm"] = ysxm, ["sfyy"] = sfyy, ["paramSched"] = paramSched });
        }

        /// <summary>
        /// 账户本人预约排班 pbid
        /// </summary>
        public AppointmentInfos Appointment(string license, string jgdm, string pbid, string paramSched)
        {
            return Post<AppointmentInfos>("Appointment", new JObject { ["license"] = license, ["jgdm"] = jgdm, ["pbid"] = pbid, ["paramSched"] = paramSched });
        }

        /// <summary>
        /// 为他人预约排班 pbid：姓名、性别、出生日期、卡类型、卡号、证件类型、证件号码、联系电话、手机号码
        /// </summary>
        public AppointmentInfos AppointmentNotOwer(string license, string jgdm, string pbid, string xm, string xb, string csrq, string klx, string kh,
            string zjlx, string zjhm, string lxdh, string sjhm, string paramSched)
        {
            return Post<AppointmentInfos>("AppointmentNotOwer", new JObject { ["license"] = license, ["jgdm"] = jgdm, ["pbid"] = pbid, ["xm"] = xm, ["xb"] = xb,
                ["csrq"] = csrq, ["klx"] = klx, ["kh"] = kh, ["zjlx"] = zjlx, ["zjhm"] = zjhm, ["lxdh"] = lxdh, ["sjhm"] = sjhm, ["paramSched"] = paramSched });
        }

        /// <summary>
        /// 医院 yydm 就诊日期在 bespsdt 至 bespedt 之间、状态为 stat 的预约
        /// </summary>
        public AppointmentInfos GetAppointmentInfoOwer(string license, string jgdm, string yydm, string bespsdt, string bespedt, int stat, string paramSched)
        {
            // stat is sent as a JSON number; every other argument in this class is sent as a
            // string.
            return Post<AppointmentInfos>("GetAppointmentInfoOwer", new JObject { ["license"] = license, ["jgdm"] = jgdm, ["yydm"] = yydm,
                ["bespsdt"] = bespsdt, ["bespedt"] = bespedt, ["stat"] = stat, ["paramSched"] = paramSched });
        }

        /// <summary>
        /// 医院 yydm 中按姓名、身份证、卡类型与卡号、社保编号（空为不限）找到的预约
        /// </summary>
        public AppointmentInfos GetAppointmentInfoNotOwer(string license, string jgdm, string yydm, string xm, string sfz, string klx, string kh, string sbbh, string paramSched)
        {
            return Post<AppointmentInfos>("GetAppointmentInfoNotOwer", new JObject { ["license"] = license, ["jgdm"] = jgdm, ["yydm"] = yydm, ["xm"] = xm,
                ["sfz"] = sfz, ["klx"] = klx, ["kh"] = kh, ["sbbh"] = sbbh, ["paramSched"] = paramSched });
        }

        /// <summary>
        /// POSTs args as JSON to url + "/" + method, e.g. base "base/" and method "Appointment"
        /// give "base/Appointment". Network and HTTP errors from WebClient propagate as
        /// WebException. A reply code other than 0 becomes an Exception carrying msg; otherwise the
        /// data member is converted to T with Newtonsoft.Json.
        /// </summary>
        private T Post<T>(string method, JObject args)
        {
            string answer;
            using (WebClient client = new WebClient())
            {
                // Encoding governs both the request body and the decoding of the reply text, so
                // Chinese names survive in both directions.
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                answer = client.UploadString(url.TrimEnd('/') + "/" + method, args.ToString());
            }
            JObject result = JObject.Parse(answer);
            // The code is read before data, so on an error reply data is never converted.
            if ((int)result["code"] != 0)
            {
                throw new Exception((string)result["msg"]);
            }
            return result["data"].ToObject<T>();
        }
    }
}
