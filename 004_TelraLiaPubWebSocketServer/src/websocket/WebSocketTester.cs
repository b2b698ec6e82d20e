/*
 * Acts as a WebSocket client that tests a server at the given host and port and reports the
 * outcome to a PopupWindow. Start opens one TCPClient with this object as its connection handler,
 * SendMessage logs outgoing text before sending it through the base class, and each incoming text
 * message is decoded as JSON, where an "open" reply with a true Result marks the popup successful.
 */
using TelraLia.Pub.WebSocketLib.net;
using TelraLia.Pub.WebSocketLib.websocket;
using TelraLia.Pub.Utils.util;
using System;
using System.Collections.Generic;
using System.Threading;
using TelraLia.Pub.Utils.helper;
using TelraLia.Pub.WebSocketServer.main;
using System.Reflection;

namespace TelraLia.Pub.WebSocketServer.websocket
{
    public class WebSocketTester : WebSocketConnection
    {
        private static LoggerHelper logger = new LoggerHelper("WebSocket");

        private readonly string host;
        private readonly int port;
        private readonly PopupWindow pw;

        private TCPClient tcpConnection;

        public WebSocketTester(PopupWindow pw, string host, int port, bool bWss)
            : base(bWss)
        {
            this.host = host;
            this.port = port;
            this.pw = pw;
        }

        public void Start()
        {
            // Repeated Start calls are ignored, so at most one TCPClient exists per tester.
            if (tcpConnection != null)
            {
                return;
            }

            tcpConnection = new TCPClient(host, port, this);
            tcpConnection.Start();
        }

        public bool IsClosed()
        {
            // Reports closed both before Start has run and after the TCP link closes.
            return tcpConnection == null || tcpConnection.IsClosed();
        }

        public void SendMessage(string message)
        {
            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), message);
            try
            {
                // Send failures are logged, not rethrown, so callers get no failure signal.
                base.SendMessage(message);
            }
            catch (Exception e)
            {
                logger.WriteErrLog(MethodBase.GetCurrentMethod(), e.Message, e);
            }
        }

        protected override void OnTextMessage(string message)
        {
            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), message);
            // Every received message waits half a second on the calling thread before parsing.
            Thread.Sleep(500);
            var obj = JSON.decode<Dictionary<string, Object>>(message);

            // Result is read before _method is checked, so every message must carry _args.Result.
            var dictionary = (Dictionary<string, Object>)obj["_args"];
            var ret = (Boolean)dictionary["Result"];
            if ("open".Equals(obj["_method"]))
            {
                if (ret == true)
                {
                    // The scheme label comes from the base class's bSsl flag.
                    pw.AddInfo((bSsl ? "wss" : "ws") + "服务启动成功!", true);
                    pw.bSuccess = true;
                }
            }
        }
    }
}
