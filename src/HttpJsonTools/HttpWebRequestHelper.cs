/*
 * Posts any object as UTF-8 JSON to the URL fixed at construction. It returns the reply text, or
 * the generic overload deserializes that text into T.
 */
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace HttpJsonTools
{
    /// <summary>
    /// 向一个地址 POST JSON 并读回应答
    /// </summary>
    public class HttpWebRequestHelper
    {
        private readonly string url;

        public HttpWebRequestHelper(string url)
        {
            this.url = url;
        }

        /// <summary>
        /// 把 data 以 JSON POST 到地址，应答 JSON 转为 T
        /// </summary>
        public T Send<T>(object data)
        {
            return JsonConvert.DeserializeObject<T>(Send(data));
        }

        /// <summary>
        /// 把 data 以 JSON POST 到地址，返回应答文本
        /// </summary>
        public string Send(object data)
        {
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            // The length is the UTF-8 byte count, not the character count; a Chinese character
            // takes three bytes.
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            // GetResponse throws WebException on error statuses and network failures, and nothing
            // here catches it. The reply is read as UTF-8 whatever charset the server names.
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
