using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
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
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.ServiceLocation;
using Microsoft.SW.Common.Hardware.Models;
using Microsoft.SW.Common.LoggerUtility;
using Microsoft.SW.Common.XmlUtility;
using MITEVEX.Imp.BatchImport.ViewModels;
using MITEVEX.Imp.IJobConfigService;
using MITEVEX.Imp.IJobConfigService.Models;
using Newtonsoft.Json.Linq;
using TelraLia.Tests;
using Xunit;

namespace MITEVEX.Import.Tests
{
    [CollectionDefinition("client")]
    public class ClientCollection : ICollectionFixture<ClientFixture>
    {
    }

    /// <summary>
    /// The business server stand-in (SwServer.exe beside the tests, a process on a free port, data\ fresh)
    /// and the local component (in-process), the client's settings pointed at them; the client composed
    /// as its bootstrapper does, a user logged in, the shipped job settings with the boxes under
    /// data\BatchImport\&lt;SystemId&gt;, a one-second interval and the card PIN; the task monitoring view
    /// model that starts the jobs.
    /// </summary>
    public sealed class ClientFixture : IDisposable
    {
        public const string Pin = "88888888";

        private readonly SwServerFixture server = new SwServerFixture();

        public int Port
        {
            get { return server.Port; }
        }

        public readonly CompositionContainer Container;

        public readonly TaskMonitoringViewModel Monitor;

        public static string Folder
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public string ServerUrl
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        public ClientFixture()
        {
            // the client runs in its folder (the XSDs are read from modules\BatchImport\XSD there)
            Environment.CurrentDirectory = Folder;

            server.PointClientHere();

            var catalog = new AggregateCatalog(new DirectoryCatalog(Path.Combine(Folder, "Modules")));
            foreach (string name in new[] { "Microsoft.Practices.Prism", "Microsoft.SW.Common", "Microsoft.SW.CommunicationServices", "MITEVEX.Task",
                "MITEVEX.Imp.JobConfigService", "MITEVEX.Imp.DataFolderWatcherJob", "MITEVEX.Imp.FormProcessorBase", "MITEVEX.Imp.DECFormProcessor",
                "MITEVEX.Imp.MFTFormProcessor", "MITEVEX.Imp.MsgHeaderProcessor", "MITEVEX.Imp.MsgHeaderProcessorJob", "MITEVEX.Imp.RetProcessorJob" })
            {
                catalog.Catalogs.Add(new AssemblyCatalog(System.Reflection.Assembly.Load(name)));
            }
            Container = new CompositionContainer(catalog);
            Container.ComposeExportedValue<ILoggerFacade>(new TextLogger());
            var locator = new MefServiceLocatorAdapter(Container);
            ServiceLocator.SetLocatorProvider(() => locator);
            Container.GetExportedValue<IModuleManager>().Run();

            Login();
            WriteSettings();
            Monitor = new TaskMonitoringViewModel(null);
        }

        public IJobConfigurationService Config
        {
            get { return ServiceLocator.Current.GetInstance<IJobConfigurationService>(); }
        }

        public static string Box(string systemId, string box)
        {
            return Path.Combine(Folder, "data", "BatchImport", systemId, box);
        }

        /// <summary>
        /// Starts the job as the task monitoring screen does and waits until done() holds; stops it again.
        /// </summary>
        public bool Run(string jobKey, Func<bool> done, int seconds = 90)
        {
            Monitor.JobsWithKey[jobKey].IsStartedJob = true;
            try
            {
                return WaitFor(done, seconds);
            }
            finally
            {
                Monitor.JobsWithKey[jobKey].IsStartedJob = false;
            }
        }

        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(200);
            }
            return true;
        }

        public static string[] Files(string systemId, string box, string pattern = "*")
        {
            string folder = Box(systemId, box);
            return Directory.Exists(folder) ? Directory.GetFiles(folder, pattern, SearchOption.AllDirectories) : new string[0];
        }

        /// <summary>
        /// A password login at the server's cas/login, kept as the login page keeps it (the account in
        /// DataLayer.User, the area server and client id in DataLayer.ClientInformation, the session
        /// cookie); no card PIN comes with it, so the jobs take the PIN from the job settings.
        /// </summary>
        private void Login()
        {
            string json;
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
            {
                json = web.DownloadString(ServerUrl + "cas/login?username=8800000001&password=" + Pin);
            }
            dynamic dataLayer = Container.GetExportedValue<DynamicObject>("DataLayer");
            dataLayer.User.Load(json);
            dataLayer.ClientInformation = new ClientInformation { HDInfo = new ClientHDInfo { ClientID = "220000000001" }, AreaInfo = new Area { AreaCode = "2200", AreaServer = ServerUrl } };
            dataLayer.Cookies = "JSESSIONID=" + (string)JObject.Parse(json)["sessionId"];
        }

        /// <summary>
        /// data\config\DFWJobSettings.xml as a user sets it up: the shipped forms with their boxes
        /// under data\BatchImport, jobs run every second; then the card PIN saved through the service.
        /// </summary>
        private void WriteSettings()
        {
            var shipped = XmlHelper.ReadXmlFile2Object<SendConfig>(Path.Combine(Folder, "modules", "BatchImport", "config", "DFWJobSettings.xml"));
            foreach (FormSetting setting in shipped.FormSettings)
            {
                new FormSettingWrapper(setting).RootDirectory = Path.Combine(Folder, "data", "BatchImport", setting.SystemId);
            }
            shipped.TimeInterval = 1;
            Directory.CreateDirectory(Path.Combine(Folder, "data", "config"));
            XmlHelper.SaveObject2XmlFile(shipped, Path.Combine(Folder, "data", "config", "DFWJobSettings.xml"));
            Config.SetUserPin(Pin);
        }

        public void Dispose()
        {
            foreach (var job in Monitor.JobsWithKey.Values.Where(j => j.IsStartedJob))
            {
                job.IsStartedJob = false;
            }
            server.Dispose();
        }
    }
}
