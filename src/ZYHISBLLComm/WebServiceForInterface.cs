/*
 * Posts the payment status of a comma-separated list of prescription codes as JSON to the
 * configured herbal pharmacy URL, with the session user as operator, and returns the raw reply.
 */
using System;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using ZYHISModel;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 智慧中药房接口（ConfigMZYSZ ZHZYYConfig/ZHZYYUrl）
    /// </summary>
    public class WebServiceForInterface : AbstractBLL
    {
        public WebServiceForInterface(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 上传处方（处方号逗号分隔）的缴费状态，返回药房的应答
        /// </summary>
        public string ZY_Interface_Upload_PayStatus(string presCodes, int payStatus, int operType)
        {
            string url = ConfigMZYSZ.GetConfigValueForValue("ZHZYYConfig", "ZHZYYUrl");
            // An empty configured URL ends the call with an exception before any request is sent.
            if (url == "")
            {
                throw new Exception("未配置智慧中药房接口地址！");
            }
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                // The property names of the anonymous object become the JSON keys, so renaming
                // them changes what the pharmacy receives.
                return client.UploadString(url, JsonConvert.SerializeObject(new { presCodes = presCodes, payStatus = payStatus, operType = operType,
                    operatorId = hisDataObj.UserSysId }));
            }
        }
    }
}
