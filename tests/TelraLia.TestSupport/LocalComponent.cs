using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TelraLia.Pub.Utils.cache;
using TelraLia.Pub.WebSocketLib.net;
using TelraLia.Pub.WebSocketLib.websocket;
using TelraLia.Pub.WebSocketServer.websocket;

namespace TelraLia.Tests
{
    /// <summary>
    /// The local component joined as the program joins it: WebSocketHandler served by a real TCPServer
    /// (ws) on a free loopback port, with FormStaticCache.mainForm on a running UI thread. Plug-ins are
    /// found through the HandlerSetting.xml and conf/ copied beside the test assembly.
    /// </summary>
    public static class LocalComponent
    {
        private static readonly object sync = new object();

        private static int port;

        public static int Port
        {
            get
            {
                // The lock makes concurrent first callers start only one server.
                lock (sync)
                {
                    // A port of 0 means the server has not been started yet.
                    if (port == 0)
                    {
                        Start();
                    }
                    return port;
                }
            }
        }

        private static void Start()
        {
            var ready = new ManualResetEvent(false);
            var ui = new Thread(() =>
            {
                var form = new Form();
                // Reading Handle creates the window on this thread. Invoke and BeginInvoke on
                // mainForm then run on this UI thread.
                var handle = form.Handle;
                FormStaticCache.mainForm = form;
                // Set only after mainForm is assigned, because Start waits on it before serving.
                ready.Set();
                // A message loop without a form runs until the process ends.
                Application.Run();
            }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ready.WaitOne();
            port = FreePort();
            new TCPServer(Protocol.Ws, port, typeof(WebSocketHandler)).Start();
        }

        public static int FreePort()
        {
            // Port 0 lets the OS pick an unused port. The listener is stopped so the server can
            // bind it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        /// <summary>Connects, reads the open greeting, sends one method call and returns its reply.</summary>
        public static JObject Call(string method, object args = null, int timeoutMs = 60000)
        {
            using (var client = WsClient.Connect(Port))
            {
                // Discards the "open" greeting before the call.
                client.Next(timeoutMs);
                return client.Call(method, args, timeoutMs);
            }
        }
    }

    /// <summary>A real WebSocket client (TCPClient) that queues what the server sends.</summary>
    public class WsClient : WebSocketConnection, IDisposable
    {
        private readonly BlockingCollection<string> inbox = new BlockingCollection<string>();

        private int nextId = 1;

        public WsClient(bool bWss) : base(bWss)
        {
        }

        public static WsClient Connect(int port, bool bWss = false)
        {
            var client = new WsClient(bWss);
            new TCPClient("127.0.0.1", port, client).Start();
            return client;
        }

        protected override void OnTextMessage(string message)
        {
            // Runs on the receiving thread. The queue hands messages to the test thread in arrival
            // order.
            inbox.Add(message);
        }

        public JObject Next(int timeoutMs = 60000)
        {
            string message;
            // Throws instead of blocking forever when nothing arrives within timeoutMs.
            if (!inbox.TryTake(out message, timeoutMs))
            {
                throw new TimeoutException("no reply");
            }
            return JObject.Parse(message);
        }

        public JObject Call(string method, object args = null, int timeoutMs = 60000)
        {
            // _id starts at 1 and increases by one per call on this connection.
            var request = new Dictionary<string, object> { { "_id", nextId++ }, { "_method", method } };
            if (args != null)
            {
                request.Add("args", args);
            }
            SendMessage(JsonConvert.SerializeObject(request));
            return Next(timeoutMs);
        }

        public void Dispose()
        {
            Close();
        }
    }
}
