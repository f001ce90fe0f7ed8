// Stand-in for the host SDK's EWS server side (Mongoose.Ews.Server.Data, Mongoose.Ews.Server,
// Ews.Server.Contract.Processor): the connector's own EWS server, registered in memory and served
// over HTTP, where a form-encoded POST of alternateId=value pairs to {address}/SetValues is how a
// building system writes its value items.
using Ews.Common;
using Ews.Server.Contract.Processor;
using Mongoose.Ews.Server;
using Mongoose.Ews.Server.Data;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;

namespace Mongoose.Ews.Server.Data
{
    public class EwsContainerItem
    {
        public string AlternateId { get; set; }
    }

    public class EwsValueItem
    {
        public string AlternateId { get; set; }
        public string Value { get; set; }
    }

    public class EwsServer
    {
        internal string Address, UserName, Password, AssemblyFile, ServiceHostClass;
        internal EwsServiceHost Host;
        internal readonly List<EwsContainerItem> ContainerItems = new List<EwsContainerItem>();
        internal readonly List<EwsValueItem> ValueItems = new List<EwsValueItem>();

        public bool IsRunning
        {
            get { return Host != null; }
        }
    }

    public class EwsServerDataAdapter : IDisposable
    {
        private static readonly Dictionary<string, EwsServer> Servers = new Dictionary<string, EwsServer>();

        public EwsServer Server { get; private set; }

        public IEnumerable<EwsContainerItem> ContainerItems
        {
            get { return Server.ContainerItems; }
        }

        public static EwsServerDataAdapter ConnectExisting(string name, string userName, string password)
        {
            EwsServer server;
            lock (Servers)
            {
                if (!Servers.TryGetValue(name, out server) || server.UserName != userName || server.Password != password)
                {
                    throw new ApplicationException("No EWS server " + name + " for these credentials");
                }
            }
            return new EwsServerDataAdapter { Server = server };
        }

        public static EwsServerDataAdapter ConnectNew(string name, string address, string realm, string userName, string password, bool startNow, bool keepRunning, string assemblyFile, string serviceHostClass)
        {
            var server = new EwsServer { Address = address, UserName = userName, Password = password, AssemblyFile = assemblyFile, ServiceHostClass = serviceHostClass };
            lock (Servers)
            {
                Servers[name] = server;
            }
            return new EwsServerDataAdapter { Server = server };
        }

        public EwsContainerItem AddContainerItem(string alternateId, string name, string description)
        {
            var item = new EwsContainerItem { AlternateId = alternateId };
            Server.ContainerItems.Add(item);
            return item;
        }

        public EwsValueItem AddValueItem(string alternateId, string name, string description, EwsValueTypeEnum type, EwsValueWriteableEnum writeable, EwsValueForceableEnum forceable, EwsValueStateEnum state, string unit, EwsContainerItem parent)
        {
            var item = new EwsValueItem { AlternateId = alternateId };
            Server.ValueItems.Add(item);
            return item;
        }

        public void StartServer()
        {
            var assembly = Assembly.Load(Path.GetFileNameWithoutExtension(Server.AssemblyFile));
            var host = (EwsServiceHost)Activator.CreateInstance(assembly.GetType(Server.ServiceHostClass, true));
            host.Start(Server);
            Server.Host = host;
        }

        public void Dispose()
        {
            if (Server.Host != null)
            {
                Server.Host.Stop();
                Server.Host = null;
            }
        }
    }
}

namespace Mongoose.Ews.Server
{
    public abstract class EwsServiceHost
    {
        private HttpListener _listener;

        protected abstract MongooseDataExchange CreateDataExchange();

        internal void Start(EwsServer server)
        {
            var listener = _listener = new HttpListener();
            listener.Prefixes.Add(server.Address.TrimEnd('/') + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Serve(server, listener.GetContext());
                    }
                    catch (Exception)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        internal void Stop()
        {
            _listener.Close();
        }

        private void Serve(EwsServer server, HttpListenerContext context)
        {
            var answer = "OK";
            try
            {
                if (context.Request.HttpMethod != "POST" || !context.Request.Url.AbsolutePath.EndsWith("/SetValues"))
                {
                    context.Response.StatusCode = 404;
                    answer = "Not found";
                }
                else
                {
                    using (var reader = new StreamReader(context.Request.InputStream))
                    {
                        CreateDataExchange().SetValues(server, HttpUtility.ParseQueryString(reader.ReadToEnd()));
                    }
                }
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = 500;
                answer = ex.Message;
            }
            var bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    public class MongooseDataExchange
    {
        protected virtual SetValuesProcessor CreateSetValuesProcessor()
        {
            return new SetValuesProcessor();
        }

        internal void SetValues(EwsServer server, NameValueCollection values)
        {
            var processor = CreateSetValuesProcessor();
            processor.Server = server;
            foreach (string alternateId in values)
            {
                processor.SetValue(alternateId, values[alternateId]);
            }
        }
    }
}

namespace Ews.Server.Contract.Processor
{
    public class SetValuesProcessor
    {
        internal EwsServer Server;

        public virtual void SetValue(string alternateId, string value)
        {
            Server.ValueItems.First(item => item.AlternateId == alternateId).Value = value;
        }
    }
}
