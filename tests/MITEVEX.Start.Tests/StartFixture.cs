using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.MefExtensions;
using Microsoft.Practices.ServiceLocation;
using Microsoft.SW.Common.Hardware.Models;
using Microsoft.SW.Common.LoggerUtility;
using Microsoft.SW.CommunicationServices;
using MITEVEX.Core.StartPage.Base;
using MITEVEX.Module.Core.Login.Models;
using Newtonsoft.Json;
using Xunit;
using LoginUser = MITEVEX.Module.Core.Login.Base.User;

namespace MITEVEX.Start.Tests
{
    /// <summary>
    /// One fixture, and so one server and one login, is shared by every class in the "start"
    /// collection. xUnit runs that collection's tests one after another.
    /// </summary>
    [CollectionDefinition("start")]
    public class StartCollection : ICollectionFixture<StartFixture>
    {
    }

    /// <summary>
    /// The business server stand-in (SwServer.exe, own process, free port, fresh data) and the client's
    /// WPF-free parts composed as the bootstrapper does (MEF, logger, service locator). The client is
    /// registered in area 2200 and logged in as LoginViewModel does it: the page at CASUrl of
    /// config\login.xml, the form posted, the reply handled as checkHTML does on resultFlag "1" and the
    /// session cookie kept in DataLayer.Cookies as HandleWebPageUpdate does.
    /// </summary>
    public sealed class StartFixture : IDisposable
    {
        public const string Account = "8800000001";

        private readonly Process server;

        public readonly int Port;

        public readonly CompositionContainer Container;

        public string LoginPage { get; private set; }

        public string LoginReply { get; private set; }

        public string ServerUrl
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        public dynamic DataLayer
        {
            get { return Container.GetExportedValue<DynamicObject>("DataLayer"); }
        }

        public StartFixture()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // Binding port 0 makes the OS pick a free port. The listener is stopped so the server
            // can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The server starts on fresh data, with nothing left by an earlier run.
            if (Directory.Exists(Path.Combine(folder, "data"))) Directory.Delete(Path.Combine(folder, "data"), true);
            var lines = new ConcurrentQueue<string>();
            // Under Mono the exe is started through mono, with the quoted exe path as the first
            // argument. Elsewhere the exe is started directly with the port alone.
            bool mono = Type.GetType("Mono.Runtime") != null;
            string exe = Path.Combine(folder, "SwServer.exe");
            server = new Process { StartInfo = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + Port) { UseShellExecute = false, RedirectStandardOutput = true } };
            // e.Data is null at the end of the stream.
            server.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Enqueue(e.Data); };
            server.Start();
            server.BeginOutputReadLine();
            // Waits at most 400 * 50 ms = 20 s for the server's "listening on" line. On a timeout
            // the fixture goes on, and the login below fails.
            for (int i = 0; i < 400 && !lines.Any(l => l.Contains("listening on")); i++) Thread.Sleep(50);
            // A constructor that throws leaves no object for xUnit to dispose, so the server
            // process is killed here before rethrowing.
            try
            {
                Container = Compose();
                Start();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        private static CompositionContainer Compose()
        {
            // the views and view models need WPF; their data parts are taken by type
            var catalog = new AggregateCatalog(
                new AssemblyCatalog(typeof(Logger).Assembly),
                new AssemblyCatalog(typeof(CommunicationService).Assembly),
                new AssemblyCatalog(typeof(MITEVEX.TerminalServices.TerminalServices).Assembly),
                new AssemblyCatalog(typeof(MITEVEX.Module.Core.DataLayer).Assembly),
                new TypeCatalog(typeof(Data_StartPage), typeof(LoginUser)));
            var container = new CompositionContainer(catalog);
            // Parts that import ILoggerFacade get this TextLogger.
            container.ComposeExportedValue<ILoggerFacade>(new TextLogger());
            var locator = new MefServiceLocatorAdapter(container);
            // This sets the locator for the whole process, over any provider set before.
            ServiceLocator.SetLocatorProvider(() => locator);
            return container;
        }

        private void Start()
        {
            // first start (AppInitViewModel.CheckClientID): the client's area and its server
            DataLayer.ClientInformation = new ClientInformation { HDInfo = new ClientHDInfo(), AreaInfo = new Area { AreaCode = "2200", AreaServer = ServerUrl } };

            LoginParameters parameters = LoginParameters.GetParameter();
            // The setting's host and path are kept, but the port is replaced with the one the
            // server took.
            string casUrl = new UriBuilder(parameters.CASUrl) { Port = Port }.Uri.ToString();
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
            {
                LoginPage = web.DownloadString(casUrl + "?clientID=&noticket=true&service=" + ServerUrl + parameters.ServerPath);
                web.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                LoginReply = web.UploadString(casUrl, "username=" + Account + "&password=88888888");
                // The result is unused: the call only throws if the reply cannot be read as a
                // LoginUser.
                JsonConvert.DeserializeObject<LoginUser>(LoginReply);
                DataLayer.User.Load(LoginReply);
                DataLayer.ClientInformation = DataLayer.ClientInformation;
                // Only the first cookie's name=value is kept, dropping its attributes.
                // "JSESSIONID=ab; Path=/" becomes "JSESSIONID=ab". With no Set-Cookie header this
                // line throws.
                DataLayer.Cookies = web.ResponseHeaders["Set-Cookie"].Split(';')[0];
            }
        }

        /// <summary>
        /// The start page files as shipped: the common file, no user file.
        /// </summary>
        public void ResetStartPage()
        {
            // BaseDirectory ends in a separator, so plain concatenation gives a valid path.
            string folder = AppDomain.CurrentDomain.BaseDirectory + "Config";
            File.Copy(AppDomain.CurrentDomain.BaseDirectory + "shipped/startpage.xml", Path.Combine(folder, "startpage.xml"), true);
            // With the per-account folder gone, getData falls back to the common file.
            if (Directory.Exists(Path.Combine(folder, Account))) Directory.Delete(Path.Combine(folder, Account), true);
        }

        public void Dispose()
        {
            if (!server.HasExited) server.Kill();
            // Waits up to 5 s for the process to end after the kill.
            server.WaitForExit(5000);
            server.Dispose();
        }
    }
}
