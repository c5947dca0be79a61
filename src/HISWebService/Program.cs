/*
 * Hosts the program's web services and its pages in one console process. Main reads the port from
 * the Port setting, or uses 8733 when the setting is absent. It opens one ServiceHost per service
 * listed in the program's own config file, then starts an HttpListener that hands requests for the
 * site's registered handler paths to an ASP.NET application domain through PageHost. Each host is
 * configured before Open and has its metadata trimmed after Open. EndOfCallBehavior wraps every
 * operation so the transactions left behind on the worker thread are rolled back after each call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Web.Hosting;
using System.Xml.Linq;
using ZYUtilTools;
using System.Xml.Schema;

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
            string port = ConfigurationManager.AppSettings["Port"] ?? "8733";
            List<ServiceHost> hosts = Open(port);
            // The site root is the parent of the program's directory: a BaseDirectory of
            // /site/bin/ becomes /site/bin after the trim, then /site after GetDirectoryName.
            HttpListener pages = OpenPages(port, Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')));
            Console.WriteLine("按 Ctrl+C 结束");
            // Blocks the main thread for good; the hosts and the page listener keep serving on
            // their own threads until the process ends.
            Thread.Sleep(Timeout.Infinite);
            GC.KeepAlive(hosts);
            GC.KeepAlive(pages);
        }

        /// <summary>
        /// 页面：站点 root（web.config 在此，本程序在其 bin 中）的 web.config 中 httpHandlers 所列的每个页面
        /// 在 http://127.0.0.1:端口/页面 应答，由 ASP.NET 运行时在站点的应用程序域中处理；页面用本程序的库
        /// </summary>
        public static HttpListener OpenPages(string port, string root)
        {
            // Creates the ASP.NET application domain rooted at the site directory with virtual
            // path /; PageHost is the object through which each request crosses into that domain.
            PageHost pageHost = (PageHost)ApplicationHost.CreateApplicationHost(typeof(PageHost), "/", root);
            HttpListener listener = new HttpListener();
            foreach (XElement handler in XDocument.Load(Path.Combine(root, "web.config")).Descendants("httpHandlers").Elements("add"))
            {
                //与 ServiceHost 同一端口：同样监听所有地址，两者共用一个端点
                listener.Prefixes.Add("http://*:" + port + "/" + (string)handler.Attribute("path") + "/");
                Console.WriteLine("http://127.0.0.1:" + port + "/" + (string)handler.Attribute("path"));
            }
            listener.Start();
            // Requests are served one at a time on a single background thread, so this thread does
            // not keep the process alive by itself.
            new Thread(() => ServePages(listener, pageHost)) { IsBackground = true }.Start();
            return listener;
        }

        private static void ServePages(HttpListener listener, PageHost pageHost)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request arrives and throws once the listener is
                    // stopped or closed, which ends this thread.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    //已关闭
                    return;
                }
                try
                {
                    // The whole request body is buffered so it can cross into the ASP.NET domain
                    // as a byte array.
                    MemoryStream body = new MemoryStream();
                    context.Request.InputStream.CopyTo(body);
                    int status;
                    string type;
                    // The path goes without its leading slash and the query without its ?, e.g.
                    // /Query.aspx?id=5 becomes Query.aspx and id=5; the connection string is
                    // passed along so the page domain reaches the same database, and status and
                    // content type come back as out values.
                    byte[] answer = pageHost.Process(context.Request.HttpMethod, context.Request.Url.AbsolutePath.TrimStart('/'),
                        context.Request.Url.Query.TrimStart('?'), context.Request.ContentType, body.ToArray(), Transfer.ConnectionString, out status, out type);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = type;
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
                catch (Exception e)
                {
                    // A failure in one request is printed and only that connection is aborted; the
                    // loop goes on with the next request.
                    Console.WriteLine(e);
                    context.Response.Abort();
                }
            }
        }

        public static List<ServiceHost> Open(string port)
        {
            List<ServiceHost> hosts = new List<ServiceHost>();
            // Reads the config file that sits beside the assembly, at the assembly path with
            // .config appended, as plain XML.
            XDocument config = XDocument.Load(typeof(Program).Assembly.Location + ".config");
            //每个宿主的监听循环各占一个线程池线程，Mono 的线程池增长很慢：先放宽其下限，首次调用才不致久等
            ThreadPool.SetMinThreads(200, 200);
            foreach (XElement service in config.Descendants("services").Elements("service"))
            {
                // The name must be a full type name in this assembly; GetType is told to throw
                // when it is missing, so one bad entry stops startup.
                Type type = typeof(Program).Assembly.GetType((string)service.Attribute("name"), true);
                // First throws when the class implements no interface marked ServiceContract; with
                // several, the first one GetInterfaces returns is used.
                Type contract = type.GetInterfaces().First(i => i.IsDefined(typeof(ServiceContractAttribute), false));
                Uri address = new Uri("http://127.0.0.1:" + port + "/" + type.Name + ".svc");
                ServiceHost host = new ServiceHost(type, address);
                host.AddServiceEndpoint(contract, new BasicHttpBinding(), "");
                //服务类在字段中存本次调用的状态：每次调用一个新对象（Mono 在无会话时不会自行如此）
                host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.PerCall;
                // Metadata publishing is added only when none is present, so a metadata behavior
                // the service declares itself is kept.
                if (host.Description.Behaviors.Find<ServiceMetadataBehavior>() == null)
                {
                    host.Description.Behaviors.Add(new ServiceMetadataBehavior { HttpGetEnabled = true });
                }
                // This parameterless instance only installs wrappers around each operation invoker
                // when the host opens.
                host.Description.Behaviors.Add(new EndOfCallBehavior());
                //HTTP 的通道监听一次只给一个通道，多等一个通道只多占一个线程池线程：每个服务只等一个
                host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = 1 });
                host.Open();
                // Runs after Open, once the host has been built with its metadata extension.
                DropSchemasWithoutNamespace(host);
                hosts.Add(host);
                Console.WriteLine(address);
            }
            return hosts;
        }

        /// <summary>
        /// Mono 的 ?wsdl 按目标命名空间登记各架构，DataSet 的架构没有命名空间，登记即出错：
        /// 去掉这样的架构和指向它的 import（DataSet 结果按 anyType 描述）
        /// </summary>
        private static void DropSchemasWithoutNamespace(ServiceHost host)
        {
            // When metadata publishing is not set up, the host is left as it is.
            ServiceMetadataExtension metadata = host.Extensions.Find<ServiceMetadataExtension>();
            if (metadata == null || metadata.Metadata == null)
            {
                return;
            }
            Collection<MetadataSection> sections = metadata.Metadata.MetadataSections;
            // ToList takes a snapshot so matching sections can be removed while going over them.
            foreach (MetadataSection section in sections.Where(s => s.Metadata is XmlSchema && ((XmlSchema)s.Metadata).TargetNamespace == null).ToList())
            {
                sections.Remove(section);
            }
            // The full name separates the WSDL document type from the WCF ServiceDescription used
            // elsewhere in this file.
            foreach (System.Web.Services.Description.ServiceDescription wsdl in sections.Select(s => s.Metadata).OfType<System.Web.Services.Description.ServiceDescription>())
            {
                foreach (XmlSchema schema in wsdl.Types.Schemas)
                {
                    // Inside each WSDL's embedded schemas, imports that name no namespace are
                    // removed, since they point at the schemas just dropped.
                    foreach (XmlSchemaImport import in schema.Includes.OfType<XmlSchemaImport>().Where(i => i.Namespace == null).ToList())
                    {
                        schema.Includes.Remove(import);
                    }
                }
            }
        }
    }

    /// <summary>
    /// 每次调用结束后回滚本线程上被丢下的事务（见 Transfer.RollbackAbandoned）
    /// </summary>
    public class EndOfCallBehavior : IServiceBehavior, IOperationInvoker
    {
        /// <summary>
        /// The wrapped invoker: null in the instance registered as a behavior, set in each wrapper
        /// that ApplyDispatchBehavior creates.
        /// </summary>
        private readonly IOperationInvoker inner;

        public EndOfCallBehavior()
        {
        }

        private EndOfCallBehavior(IOperationInvoker inner)
        {
            this.inner = inner;
        }

        public bool IsSynchronous
        {
            // Reports synchronous so the dispatcher calls Invoke, the only path that rolls back;
            // InvokeBegin and InvokeEnd just forward.
            get { return true; }
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            // OfType skips dispatchers of other kinds; every operation on every endpoint gets its
            // own wrapper around its current invoker.
            foreach (ChannelDispatcher channel in host.ChannelDispatchers.OfType<ChannelDispatcher>())
            {
                foreach (DispatchOperation operation in channel.Endpoints.SelectMany(e => e.DispatchRuntime.Operations))
                {
                    operation.Invoker = new EndOfCallBehavior(operation.Invoker);
                }
            }
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
        }

        public void Validate(ServiceDescription description, ServiceHostBase host)
        {
        }

        public object[] AllocateInputs()
        {
            return inner.AllocateInputs();
        }

        public object Invoke(object instance, object[] inputs, out object[] outputs)
        {
            try
            {
                return inner.Invoke(instance, inputs, out outputs);
            }
            finally
            {
                // Placed in finally so the rollback runs even when the operation throws, before
                // the exception reaches the dispatcher.
                Transfer.RollbackAbandoned();
            }
        }

        public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
        {
            return inner.InvokeBegin(instance, inputs, callback, state);
        }

        public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
        {
            return inner.InvokeEnd(instance, out outputs, result);
        }
    }
}
