/*
 * Main starts each server, then sleeps forever so the background threads made by Listen keep
 * serving; each request body is read as UTF-8, passed to the handler, and its result written back,
 * or the response aborted on failure.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs
{
    /// <summary>
    /// 启动 stubs/ 下的全部替代服务器（各监听 127.0.0.1 上自己的端口），运行到进程结束
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            CrowdFunding.CrowdFundingServer.Start();
            HuLianHuTong.HuLianHuTongServer.Start();
            SelriNex.SelriNexServer.Start();
            CybeNix.CybeNixServer.Start();
            RemoteConsultation.RemoteConsultationServer.Start();
            WangYi.WangYiServer.Start();
            Lis.LisServer.Start();
            ZYPF.ZYPFServer.Start();
            Physical.PhysicalServer.Start();
            Mcu.McuServer.Start();
            SmartPharmacy.SmartPharmacyServer.Start();
            CybeNixPay.CybeNixPayServer.Start();
            NetPay.NetPayServer.Start();
            MobileDoctor.MobileDoctorServer.Start();
            Console.WriteLine("按 Ctrl+C 结束");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// 在 prefix 上监听，每个请求的正文交给 handle，回写它的结果
        /// </summary>
        public static HttpListener Listen(string prefix, Func<HttpListenerRequest, string, string> handle)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine(prefix);
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (HttpListenerException)
                    {
                        return;
                    }
                    try
                    {
                        string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                        byte[] answer = Encoding.UTF8.GetBytes(handle(context.Request, body));
                        context.Response.ContentType = "application/json; charset=utf-8";
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                        context.Response.Close();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                        context.Response.Abort();
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }
    }
}
