/*
 * Runs a page request inside the site's ASP.NET application domain for a caller in another domain.
 * Process sets the shared connection string and hands a PageRequest to HttpRuntime. It then blocks
 * until the runtime signals end of request and returns the captured status, content type and body
 * bytes. PageRequest supplies the verb, headers and preloaded body, and records what the page
 * writes.
 */
using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using ZYUtilTools;

namespace HISWebService
{
    /// <summary>
    /// 站点应用程序域中的页面宿主：宿主程序收到的页面请求交给 ASP.NET 运行时（HttpRuntime）处理，带回应答
    /// </summary>
    public class PageHost : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            // A null lease means the remoting lifetime never expires, so the caller's proxy stays
            // usable.
            return null;
        }

        /// <summary>
        /// 处理一个请求（page 为站点内路径，如 PatMTCApi.aspx）；页面用宿主程序的库 connectionString
        /// </summary>
        public byte[] Process(string verb, string page, string query, string contentType, byte[] body, string connectionString, out int status, out string responseType)
        {
            // The connection string is set before processing so that the page sees it.
            Transfer.ConnectionString = connectionString;
            PageRequest request = new PageRequest(verb, page, query, contentType, body);
            // ProcessRequest can finish asynchronously, so Output is read only after EndOfRequest
            // sets Done.
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne();
            // This runs only after the page has completed.
            Transfer.RollbackAbandoned();
            status = request.Status;
            responseType = request.ContentType;
            return request.Output.ToArray();
        }

        /// <summary>
        /// 一个请求：方法、路径、查询串、请求体已在手；应答的状态、类型与内容记下
        /// </summary>
        private class PageRequest : SimpleWorkerRequest
        {
            private readonly string verb;
            private readonly string contentType;
            private readonly byte[] body;

            public PageRequest(string verb, string page, string query, string contentType, byte[] body)
                : base(page, query, TextWriter.Null)
            {
                this.verb = verb;
                this.contentType = contentType;
                this.body = body;
                // Status stays 200 if the page never sends one.
                Status = 200;
                Output = new MemoryStream();
                Done = new ManualResetEvent(false);
            }

            public int Status { get; private set; }

            public string ContentType { get; private set; }

            public MemoryStream Output { get; private set; }

            public ManualResetEvent Done { get; private set; }

            public override string GetHttpVerbName()
            {
                return verb;
            }

            public override string GetKnownRequestHeader(int index)
            {
                if (index == HeaderContentType)
                {
                    return contentType;
                }
                // Content-Type and Content-Length come from the caller's values; other headers
                // fall back to the base request.
                return index == HeaderContentLength ? body.Length.ToString() : base.GetKnownRequestHeader(index);
            }

            public override byte[] GetPreloadedEntityBody()
            {
                return body;
            }

            public override bool IsEntireEntityBodyIsPreloaded()
            {
                // The whole body is handed over up front, so the runtime does not try to read
                // more.
                return true;
            }

            public override void SendStatus(int statusCode, string statusDescription)
            {
                Status = statusCode;
            }

            public override void SendKnownResponseHeader(int index, string value)
            {
                // Only Content-Type is kept, and the other response headers are discarded.
                if (index == HeaderContentType)
                {
                    ContentType = value;
                }
            }

            public override void SendResponseFromMemory(byte[] data, int length)
            {
                Output.Write(data, 0, length);
            }

            public override void EndOfRequest()
            {
                Done.Set();
            }
        }
    }
}
