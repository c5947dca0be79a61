using System.Net;
using System.Text;
using ZYHISModel;

namespace ZYHISBLLDRUG.DrugShare
{
    /// <summary>
    /// 医疗社区平台（ConfigDrug MedicalCommunity/McuServerIp）的客户端
    /// </summary>
    public class WebServiceForCenterVsLocal
    {
        /// <summary>
        /// 平台不区分操作员，hisDataObj 不用
        /// </summary>
        public WebServiceForCenterVsLocal(HISDataObj hisDataObj)
        {
        }

        /// <summary>
        /// 把 JSON 参数 POST 到 url，返回平台的应答正文
        /// </summary>
        public string doHttpPost(string url, string param)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                return client.UploadString(url, "POST", param);
            }
        }
    }
}
