using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using TelraLia.Pub.WebSocketLib.websocket;

namespace TelraLia.Pub.WebSocketLib.net
{
    /// <summary>
    /// WebSocket 客户端: 连接(conn 为 wss 时走 TLS)并完成握手, 之后在后台线程上把消息交给 conn.
    /// </summary>
    public class TCPClient
    {
        private readonly string host;

        private readonly int port;

        private readonly WebSocketConnection conn;

        private TcpClient client;

        private bool started;

        public TCPClient(string host, int port, WebSocketConnection conn)
        {
            this.host = host;
            this.port = port;
            this.conn = conn;
        }

        /// <summary>
        /// 连接并握手, 失败时抛出异常; 成功后在读线程上调用 conn 的 OnOpen 与 OnTextMessage.
        /// </summary>
        public void Start()
        {
            client = new TcpClient();
            Stream stream;
            try
            {
                client.Connect(host, port);
                stream = client.GetStream();
                if (conn.Wss)
                {
                    // Limits how long the TLS handshake can wait for data. Handshake sets the
                    // timeout again and clears it to 0 afterwards.
                    client.ReceiveTimeout = TCPServer.HandshakeTimeoutMs;
                    var ssl = new SslStream(stream, false, AcceptLocalCertificate);
                    // Only TLS 1.2 is offered, with no client certificate and no revocation check.
                    ssl.AuthenticateAsClient(host, null, SslProtocols.Tls12, false);
                    stream = ssl;
                }
            }
            catch (Exception)
            {
                // Covers only connect and TLS failures. A failed Handshake closes the socket
                // itself through Abort.
                client.Close();
                throw;
            }

            conn.Handshake(client, stream, host, port, TCPServer.HandshakeTimeoutMs);
            // Set only after a successful handshake, so IsClosed stays true when Start threw.
            started = true;

            // A background thread does not keep the process alive.
            var th = new Thread(conn.Run) { IsBackground = true };
            th.Start();
        }

        /// <summary>
        /// 未连接成功或连接已结束时为 true.
        /// </summary>
        public bool IsClosed()
        {
            return !started || conn.Closed;
        }

        /// <summary>
        /// 本机服务的证书是自签名的, 名称也不一定对应连接所用的地址: 对回环地址的连接一概接受.
        /// </summary>
        private bool AcceptLocalCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None)
            {
                return true;
            }
            // client is assigned before the TLS handshake, so the remote endpoint can be read
            // here.
            var remote = client.Client.RemoteEndPoint as IPEndPoint;
            return remote != null && IPAddress.IsLoopback(remote.Address);
        }
    }
}
