using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.MefExtensions;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.ServiceLocation;
using Microsoft.SW.Common.Hardware.Models;
using Microsoft.SW.Common.LoggerUtility;
using Microsoft.SW.CommunicationServices;
using System.ComponentModel.Composition;
using Newtonsoft.Json.Linq;
using TelraLia.Tests;
using Xunit;

namespace MITEVEX.Communication.Tests
{
    [CollectionDefinition("client")]
    public class ClientCollection : ICollectionFixture<ClientFixture>
    {
    }

    /// <summary>
    /// The business server stand-in (SwServer.exe beside the tests, a process on a free port, data\ fresh)
    /// and the local component (in-process); the client's settings (Config\Routing.xml module SW,
    /// Config\Transactions.xml SW.WSS.Local) point at them. The client is composed as its bootstrapper
    /// does: MEF catalog of its assemblies and Modules\, logger, service locator, modules run.
    /// </summary>
    public sealed class ClientFixture : IDisposable
    {
        public const string Account = "8800000001";

        private readonly SwServerFixture server = new SwServerFixture();

        public int Port
        {
            get { return server.Port; }
        }

        public readonly CompositionContainer Container;

        public string ServerUrl
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        public dynamic DataLayer
        {
            get { return Container.GetExportedValue<DynamicObject>("DataLayer"); }
        }

        public ClientFixture()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            server.PointClientHere();

            var catalog = new AggregateCatalog(
                new AssemblyCatalog(typeof(Microsoft.Practices.Prism.MefExtensions.Modularity.MefModuleManager).Assembly),
                new AssemblyCatalog(typeof(Logger).Assembly),
                new AssemblyCatalog(typeof(CommunicationService).Assembly),
                new AssemblyCatalog(typeof(MITEVEX.TerminalServices.TerminalServices).Assembly),
                new DirectoryCatalog(Path.Combine(folder, "Modules")));
            Container = new CompositionContainer(catalog);
            Container.ComposeExportedValue<ILoggerFacade>(new TextLogger());
            var locator = new MefServiceLocatorAdapter(Container);
            ServiceLocator.SetLocatorProvider(() => locator);
            Container.GetExportedValue<IModuleManager>().Run();
        }

        /// <summary>
        /// Logs in at the server's cas/login and keeps the session as the login page does: the reply in
        /// DataLayer.User, the area server in DataLayer.ClientInformation, the cookie in DataLayer.Cookies.
        /// </summary>
        public void Login()
        {
            string json;
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
            {
                json = web.DownloadString(ServerUrl + "cas/login?username=" + Account + "&password=88888888");
            }
            dynamic dataLayer = DataLayer;
            dataLayer.User.Load(json);
            dataLayer.ClientInformation = new ClientInformation { HDInfo = new ClientHDInfo(), AreaInfo = new Area { AreaCode = "2200", AreaServer = ServerUrl } };
            dataLayer.Cookies = "JSESSIONID=" + (string)JObject.Parse(json)["sessionId"];
        }

        public void Dispose()
        {
            server.Dispose();
        }
    }
}
