/*
 * Posts a JSON string to a URL read from configuration and returns the reply body as text.
 * CrowdFundingQuery passes the configured webUrl to HttpPost, which sets the JSON content type and
 * length, writes the body, then reads the whole response.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;

namespace HISWebService.CrowdFunding
{
    public class BlCharitableCrowdRaising
    {
        /// <summary>
        /// Read from the CharitableCrowdRaising section, key CrowdFundingURL, each time an instance
        /// is created.
        /// </summary>
        public string webUrl = ZYHISBLLComm.ConfigIn.GetConfigValueForValue("CharitableCrowdRaising", "CrowdFundingURL");
        public string CrowdFundingQuery(string json)
        {
            return HttpPost(webUrl, json);
        }
        public string HttpPost(string url, string param, Dictionary<string, string> header = null)
        {
            string strURL = url;
            string result = string.Empty;
            //创建一个HTTP请求  
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strURL);
                //Post请求方式  
                request.Method = "POST";
                //内容类型
                request.ContentType = "application/json";
                //设置参数长度               
                request.ContentLength = Encoding.UTF8.GetByteCount(param);
                // Optional headers are added as given; null or an empty dictionary adds none.
                if (header != null && header.Count > 0)
                {
                    foreach (var kv in header)
                    {
                        request.Headers.Add(kv.Key, kv.Value);
                    }
                }
                //创建输入流
                using (Stream outputStream = request.GetRequestStream())
                {
                    // StreamWriter's default encoding is UTF-8 without a byte order mark, which
                    // matches the byte count used for ContentLength above.
                    using (StreamWriter sw = new StreamWriter(outputStream))
                    {
                        sw.Write(param);
                    }
                }
                //获得响应流
                HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse();
                //创建输出流
                using (Stream s = httpWebResponse.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(s))
                    {
                        //读取响应信息
                        result = sr.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including error statuses that GetResponse raises as WebException,
                // ends as an empty string, so callers cannot tell a failure from an empty reply.
                result = "";
            }
            return result;
        }
    }
}
