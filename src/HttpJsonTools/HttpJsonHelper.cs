/*
 * Reads JSON from an ASP.NET request body and writes objects as JSON to a response, using Json.NET
 * in both directions.
 */
using System.IO;
using System.Web;
using Newtonsoft.Json;

namespace HttpJsonTools
{
    /// <summary>
    /// 页面请求体中的 JSON 与应答的 JSON
    /// </summary>
    public static class HttpJsonHelper
    {
        /// <summary>
        /// 请求体的文本（按请求的编码读）；urlDecode 时先作 URL 解码
        /// </summary>
        public static string GetStringFromRequest(HttpRequest request, bool urlDecode)
        {
            // Rewinds the input stream so the body can still be read after something else has
            // consumed it.
            request.InputStream.Position = 0;
            string text = new StreamReader(request.InputStream, request.ContentEncoding).ReadToEnd();
            // The request's encoding is used both to read the stream and for the URL decode.
            return urlDecode ? HttpUtility.UrlDecode(text, request.ContentEncoding) : text;
        }

        /// <summary>
        /// 请求体的 JSON 转为 T；请求体为空时为 null
        /// </summary>
        public static T GetInstanceFromRequest<T>(HttpRequest request, bool urlDecode) where T : class
        {
            return JsonConvert.DeserializeObject<T>(GetStringFromRequest(request, urlDecode));
        }

        /// <summary>
        /// 把对象以 JSON（UTF-8）写入应答
        /// </summary>
        public static void SendObjectToResponse(object data, HttpResponse response)
        {
            // The content type and encoding are set before Write, so the JSON goes out as UTF-8
            // with a matching header.
            response.ContentType = "application/json; charset=utf-8";
            response.ContentEncoding = System.Text.Encoding.UTF8;
            response.Write(JsonConvert.SerializeObject(data));
        }
    }
}
