using System;
using System.Net.Sockets;

namespace TelraLia.Pub.WebSocketLib.net
{
    /// <summary>
    /// 测试指定地址的 TCP 端口在超时时间内是否可以连接.
    /// </summary>
    public class Telnet : IDisposable
    {
        public string address;

        public int port;

        private readonly int timeoutMs;

        private TcpClient client;

        public Telnet(string address, int port, int timeoutMs)
        {
            this.address = address;
            this.port = port;
            this.timeoutMs = timeoutMs;
        }

        /// <summary>
        /// 连接成功返回 true; 连接被拒绝、地址无法解析或超时返回 false.
        /// </summary>
        public bool Connect()
        {
            // Closes any previous client first, so Connect can be called repeatedly.
            Dispose();
            client = new TcpClient();
            try
            {
                var task = client.ConnectAsync(address, port);
                // If Wait times out, the connect may still be running; the next Connect or Dispose
                // closes it. A failed connect makes Wait throw AggregateException.
                return task.Wait(timeoutMs) && client.Connected;
            }
            catch (AggregateException)
            {
                return false;
            }
            catch (SocketException)
            {
                // Errors are reported as false instead of propagating.
                return false;
            }
        }

        public void Dispose()
        {
            if (client != null)
            {
                client.Close();
                client = null;
            }
        }
    }
}
