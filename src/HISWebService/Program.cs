using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using System.Xml.Linq;

namespace HISWebService
{
    /// <summary>
    /// 宿主程序：App.config 的 system.serviceModel/services 中每个 service 开一个 ServiceHost，
    /// 地址 http://127.0.0.1:端口/类名.svc，basicHttpBinding，?wsdl 打开；运行到进程结束
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            List<ServiceHost> hosts = Open(ConfigurationManager.AppSettings["Port"] ?? "8733");
            Console.WriteLine("按 Ctrl+C 结束");
            Thread.Sleep(Timeout.Infinite);
            GC.KeepAlive(hosts);
        }

        public static List<ServiceHost> Open(string port)
        {
            List<ServiceHost> hosts = new List<ServiceHost>();
            XDocument config = XDocument.Load(typeof(Program).Assembly.Location + ".config");
            foreach (XElement service in config.Descendants("services").Elements("service"))
            {
                Type type = typeof(Program).Assembly.GetType((string)service.Attribute("name"), true);
                Type contract = type.GetInterfaces().First(i => i.IsDefined(typeof(ServiceContractAttribute), false));
                Uri address = new Uri("http://127.0.0.1:" + port + "/" + type.Name + ".svc");
                ServiceHost host = new ServiceHost(type, address);
                host.AddServiceEndpoint(contract, new BasicHttpBinding(), "");
                if (host.Description.Behaviors.Find<ServiceMetadataBehavior>() == null)
                {
                    host.Description.Behaviors.Add(new ServiceMetadataBehavior { HttpGetEnabled = true });
                }
                host.Open();
                hosts.Add(host);
                Console.WriteLine(address);
            }
            return hosts;
        }
    }
}
