using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace HISWebService.Tests.Foundation
{
    public class ProgramTests : TestDatabase
    {
        /// <summary>
        /// Mono 的 ServiceHost 在开它的线程上留下已完成的 TransactionScope，故在另一线程上开关宿主
        /// </summary>
        [Fact]
        public void EveryServiceOfAppConfigAnswersItsWsdlAndASoapCall()
        {
            System.Exception failure = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    OpenAndCall();
                }
                catch (System.Exception ex)
                {
                    failure = ex;
                }
            });
            thread.Start();
            thread.Join();
            if (failure != null)
            {
                throw failure;
            }
        }

        private static void OpenAndCall()
        {
            List<ServiceHost> hosts = Program.Open("8790");
            try
            {
                WebClient client = new WebClient { Encoding = System.Text.Encoding.UTF8 };
                foreach (ServiceHost host in hosts)
                {
                    Assert.Contains("wsdl:definitions", client.DownloadString(host.BaseAddresses[0] + "?wsdl"));
                }
                client.Headers.Add("Content-Type", "text/xml; charset=utf-8");
                client.Headers.Add("SOAPAction", "\"http://tempuri.org/IBigDataService/ModifyOrderLimitInvalid\"");
                string answer = client.UploadString("http://127.0.0.1:8790/BigDataService.svc",
                    "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><ModifyOrderLimitInvalid xmlns=\"http://tempuri.org/\"><autoIds>1</autoIds></ModifyOrderLimitInvalid></s:Body></s:Envelope>");
                Assert.Contains("&lt;IsSuccess&gt;0&lt;/IsSuccess&gt;", answer);
            }
            finally
            {
                hosts.ForEach(h => h.Close());
            }
        }
    }
}
