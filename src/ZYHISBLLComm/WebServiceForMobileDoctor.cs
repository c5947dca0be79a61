/*
 * Calls the mobile doctor service in two ways. The discharge message is sent synchronously from
 * the info property, which callers must set first, to its own configured URL. Other methods are
 * posted from a thread pool worker as {method, data} to the base URL plus the method name, and
 * failures are logged rather than thrown.
 */
using System;
using System.Threading;
using HttpJsonTools;
using ZYHISDAL;
using ZYHISModel;
using ZYHISModel.IN;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 调用移动医生端接口（ConfigHsz MobileDoctorWebService：WebServiceUrl 下的各方法、WebServiceUrlNew 网医出院消息）
    /// </summary>
    public class WebServiceForMobileDoctor : AbstractBLL
    {
        public WebServiceForMobileDoctor(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 要推给网医的出院医嘱消息
        /// </summary>
        public DataToYxForOutHos info { get; set; }

        /// <summary>
        /// 把 info 推给网医，返回应答
        /// </summary>
        public string SendDataToYxForOutHos()
        {
            return new HttpWebRequestHelper(ConfigHsz.GetConfigValueForValue("MobileDoctorWebService", "WebServiceUrlNew")).Send(info);
        }

        /// <summary>
        /// 异步调用接口的某方法（POST {method, data}）；失败记入错误日志
        /// </summary>
        public void AsyncMobileDoctor(string method, string[] data)
        {
            // The URL is read before the work is queued, so a configuration failure reaches the
            // caller instead of the error log.
            string url = ConfigHsz.GetConfigValueForValue("MobileDoctorWebService", "WebServiceUrl") + method;
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    new HttpWebRequestHelper(url).Send(new { method, data });
                }
                catch (Exception ex)
                {
                    ErrorLog.AddErrorLog("AsyncMobileDoctor", ex, "WebServiceForMobileDoctor");
                }
            });
        }
    }
}
