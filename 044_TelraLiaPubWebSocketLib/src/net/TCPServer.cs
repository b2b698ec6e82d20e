using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using TelraLia.Pub.Config;
using TelraLia.Pub.Utils.helper;
using TelraLia.Pub.WebSocketLib.websocket;

namespace TelraLia.Pub.WebSocketLib.net
{
    /// <summary>
    /// 本机 WebSocket 服务: 在回环地址的指定端口监听, 每个客户端由 connectionType 的一个新实例
    /// (构造参数 bWss) 在自己的线程上处理. wss 时先以配置的 PFX 证书完成 TLS.
    /// </summary>
    public class TCPServer
    {
        private static LoggerHelper logger = new LoggerHelper("WebSocket");

        // 握手(TLS 与 HTTP 升级)阶段的读超时
        internal const int HandshakeTimeoutMs = 10000;

        private readonly Protocol protocol;

        private readonly int port;

        private readonly Type connectionType;

        private TcpListener listener;

        private X509Certificate2 certificate;

        public TCPServer(Protocol protocol, int port, Type connectionType)
        {
            this.protocol = protocol;
            this.port = port;
            this.connectionType = connectionType;
        }

        /// <summary>
        /// 绑定端口(失败时抛出 SocketException)并在后台线程上开始接受连接.
        /// </summary>
        public void Start()
        {
            if (protocol == Protocol.Wss)
            {
                try
                {
                    certificate = LoadCertificate();
                }
                catch (Exception ex)
                {
                    // 没有证书时端口照常监听, 但 wss 连接无法建立
                    logger.WriteErrLog(MethodBase.GetCurrentMethod(), "wss证书加载失败:" + ex.Message, ex);
                }
            }

            // Listening on loopback only means other machines cannot connect. Start throws
            // SocketException when the port is taken; the certificate is loaded before this.
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();

            // Background thread, so it does not keep the process alive. The name carries the port.
            var th = new Thread(AcceptLoop) { IsBackground = true, Name = "TCPServer-" + port };
            th.Start();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    // Blocks until a client connects. Disposing the listener ends the loop through
                    // ObjectDisposedException.
                    client = listener.AcceptTcpClient();
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException ex)
                {
                    logger.WriteErrLog(MethodBase.GetCurrentMethod(), "接受连接出错:" + ex.Message, ex);
                    // A failed accept drops only that attempt, and listening goes on.
                    continue;
                }

                // One thread per client, because each connection's read loop blocks its own
                // thread.
                var th = new Thread(() => Serve(client)) { IsBackground = true };
                th.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            WebSocketConnection conn;
            Stream stream;
            try
            {
                // 以数组传参: 单个 bool 会绑定到 CreateInstance(Type, bool nonPublic)
                conn = (WebSocketConnection)Activator.CreateInstance(connectionType, new object[] { protocol == Protocol.Wss });
                stream = client.GetStream();
                if (protocol == Protocol.Wss)
                {
                    if (certificate == null)
                    {
                        throw new InvalidOperationException("没有可用的wss证书.");
                    }
                    // Keeps a silent client from holding this thread in the TLS handshake.
                    // RunServer resets the timeout.
                    client.ReceiveTimeout = HandshakeTimeoutMs;
                    var ssl = new SslStream(stream, false);
                    ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                    stream = ssl;
                }
            }
            catch (Exception ex)
            {
                logger.WriteErrLog(MethodBase.GetCurrentMethod(), "建立" + protocol + "连接失败:" + ex.Message, ex);
                client.Close();
                return;
            }

            // Outside the try: from here on, the connection handles its own failures.
            conn.RunServer(client, stream, HandshakeTimeoutMs);
        }

        private static X509Certificate2 LoadCertificate()
        {
            var file = GetSetting("App/WebSocket/WssCertificate", @"cert\wss.pfx");
            var password = GetSetting("App/WebSocket/WssCertificatePassword", "telralia");
            // A relative setting is resolved against the application base directory, with
            // backslashes turned into the platform separator. An absolute path is used as it is.
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file.Replace('\\', Path.DirectorySeparatorChar));
            return new X509Certificate2(path, password);
        }

        /// <summary>
        /// 读取 Setting.xml 中的设置; 文件或设置项不存在时取默认值.
        /// </summary>
        private static string GetSetting(string path, string defaultValue)
        {
            try
            {
                // A missing file or item falls back to the default through either exception.
                return ConfigHelper.GetConfigWithDefaultValue(ConfigItem.Setting, path, defaultValue);
            }
            catch (ArgumentException)
            {
                return defaultValue;
            }
            catch (ConfigException)
            {
                return defaultValue;
            }
        }
    }
}
