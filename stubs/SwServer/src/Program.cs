// Stand-in for the business server and its file server (not part of the share): a small HTTP
// server bound to 127.0.0.1 that serves the routes in Routes.cs. Files live under <program folder>data\.
using System;
using System.Configuration;
using System.Threading;

namespace SwServer
{
    public static class Program
    {
        /// <summary>
        /// SwServer.exe [port]: without a port the "port" setting of SwServer.exe.config is used.
        /// Runs until Ctrl+C or until the process is ended.
        /// </summary>
        public static int Main(string[] args)
        {
            int port;
            string value = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["port"];
            if (!int.TryParse(value, out port) || port <= 0 || port > 65535)
            {
                Console.Error.WriteLine("usage: SwServer.exe [port]  (or the \"port\" setting in SwServer.exe.config)");
                return 2;
            }

            BizRoutes.Register(Routes.All);
            HttpServer server = new HttpServer(port, Routes.All);
            server.Start();
            Console.WriteLine("SwServer listening on http://127.0.0.1:{0}/, data in {1}", port, HttpServer.DataDir);

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
