using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using TelraLia.Pub.WebSocketLib.net;
using TelraLia.Pub.WebSocketLib.websocket;
using Xunit;

namespace TelraLia.Pub.WebSocketLib.Tests
{
    /// <summary>Server side: echoes every text message and counts OnOpen/OnClose.</summary>
    public class EchoConnection : WebSocketConnection
    {
        /// <summary>
        /// These are static because the server creates its own instances from the type. The tests
        /// compare changes, since other tests also add to them.
        /// </summary>
        public static int Opens, Closes;

        public EchoConnection(bool bWss) : base(bWss) { }

        /// <summary>
        /// Interlocked, because the callbacks arrive on server threads.
        /// </summary>
        protected override void OnOpen() { Interlocked.Increment(ref Opens); }

        protected override void OnClose() { Interlocked.Increment(ref Closes); }

        protected override void OnTextMessage(string message) { SendMessage(message); }
    }

    /// <summary>Client side: queues what it receives.</summary>
    public class ClientConnection : WebSocketConnection
    {
        public readonly BlockingCollection<string> Received = new BlockingCollection<string>();
        public readonly ManualResetEventSlim Opened = new ManualResetEventSlim();
        public int Closes;

        public ClientConnection(bool bWss) : base(bWss) { }

        public bool Secure { get { return bSsl; } }

        protected override void OnOpen() { Opened.Set(); }

        protected override void OnClose() { Interlocked.Increment(ref Closes); }

        protected override void OnTextMessage(string message) { Received.Add(message); }

        public string Next()
        {
            string s;
            // The timeout makes a missing reply fail the test instead of hanging it.
            Assert.True(Received.TryTake(out s, 10000), "no message within 10 s");
            return s;
        }
    }

    public class WebSocketLibTests
    {
        private static int FreePort()
        {
            // The port is freed before use, so it is only very likely to still be free.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static string Text(int length)
        {
            var sb = new StringBuilder();
            while (sb.Length < length)
            {
                sb.Append("中文报文abc-");
            }
            return sb.ToString(0, length);
        }

        private static void WaitFor(Func<bool> cond)
        {
            for (var i = 0; i < 100 && !cond(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(cond());
        }

        [Fact]
        public void Ws_EchoesAllLengthForms_AndOpensAndClosesOnce()
        {
            var port = FreePort();
            new TCPServer(Protocol.Ws, port, typeof(EchoConnection)).Start();
            int opens = EchoConnection.Opens, closes = EchoConnection.Closes;

            var conn = new ClientConnection(false);
            var client = new TCPClient("127.0.0.1", port, conn);
            client.Start();
            Assert.True(conn.Opened.Wait(5000));
            Assert.False(client.IsClosed());

            // These lengths cover all three payload length forms: 7-bit (up to 125), 16-bit (up to
            // 65535) and 64-bit.
            foreach (var len in new[] { 10, 300, 70000 })
            {
                var msg = Text(len);
                conn.SendMessage(msg);
                Assert.Equal(msg, conn.Next());
            }

            conn.Close();
            WaitFor(() => client.IsClosed() && EchoConnection.Closes == closes + 1 && conn.Closes == 1);
            // An extra pause so that a second OnOpen or OnClose would show up in the counts.
            Thread.Sleep(200);
            Assert.Equal(opens + 1, EchoConnection.Opens);
            Assert.Equal(closes + 1, EchoConnection.Closes);
            Assert.Equal(1, conn.Closes);
        }

        [Fact]
        public void Wss_EchoesOverTls_WithLocalSelfSignedCertificate()
        {
            var pfx = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cert", "wss.pfx");
            // The certificate is made once with openssl and reused while the file exists.
            if (!File.Exists(pfx) && !MakePfx(pfx))
            {
                return; // no openssl here: nothing to test with
            }

            var port = FreePort();
            new TCPServer(Protocol.Wss, port, typeof(EchoConnection)).Start();

            var conn = new ClientConnection(true);
            var client = new TCPClient("127.0.0.1", port, conn);
            client.Start();
            Assert.True(conn.Opened.Wait(5000));
            conn.SendMessage("{\"_method\":\"echo\",\"args\":\"你好wss\"}");
            Assert.Equal("{\"_method\":\"echo\",\"args\":\"你好wss\"}", conn.Next());
            conn.Close();
            WaitFor(client.IsClosed);
        }

        [Fact]
        public void Server_ReassemblesFragments_AnswersPing_AndCloseHandshake()
        {
            var port = FreePort();
            new TCPServer(Protocol.Ws, port, typeof(EchoConnection)).Start();

            using (var tcp = new TcpClient("127.0.0.1", port))
            {
                var s = tcp.GetStream();
                s.ReadTimeout = 10000;
                // Any 16 random bytes in base64 serve as the handshake key.
                var key = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
                var req = Encoding.ASCII.GetBytes("GET / HTTP/1.1\r\nHost: 127.0.0.1\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n"
                    + "Sec-WebSocket-Key: " + key + "\r\nSec-WebSocket-Version: 13\r\n\r\n");
                s.Write(req, 0, req.Length);
                var head = ReadHead(s);
                Assert.StartsWith("HTTP/1.1 101", head);
                // The accept value is the base64 SHA-1 of the key plus the fixed WebSocket GUID.
                var accept = Convert.ToBase64String(SHA1.Create().ComputeHash(
                    Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                Assert.Contains("Sec-WebSocket-Accept: " + accept + "\r\n", head);

                var bytes = Encoding.UTF8.GetBytes("分片消息-fragmented");
                // Four bytes end inside a three-byte UTF-8 character, so the text is only valid
                // once reassembled.
                WriteFrame(s, false, 0x1, bytes.Take(4).ToArray()); // splits a Chinese character
                // A control frame between fragments must be answered at once, so the pong arrives
                // before the echo.
                WriteFrame(s, true, 0x9, Encoding.ASCII.GetBytes("hi"));
                WriteFrame(s, false, 0x0, bytes.Skip(4).Take(6).ToArray());
                WriteFrame(s, true, 0x0, bytes.Skip(10).ToArray());

                var pong = ReadFrame(s);
                Assert.Equal(0xA, pong.Item1);
                Assert.Equal("hi", Encoding.ASCII.GetString(pong.Item2));
                var echo = ReadFrame(s);
                Assert.Equal(0x1, echo.Item1);
                Assert.Equal("分片消息-fragmented", Encoding.UTF8.GetString(echo.Item2));

                // 0x03E8 is close status 1000, normal closure. The server must echo it back.
                WriteFrame(s, true, 0x8, new byte[] { 0x03, 0xE8 });
                var close = ReadFrame(s);
                Assert.Equal(0x8, close.Item1);
                Assert.Equal(new byte[] { 0x03, 0xE8 }, close.Item2);
                Assert.Equal(0, s.Read(new byte[1], 0, 1)); // server then drops the connection
            }
        }

        [Fact]
        public void Start_ThrowsWhenPortIsTaken()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            try
            {
                var port = ((IPEndPoint)l.LocalEndpoint).Port;
                // ThrowsAny, because the exact SocketException subtype is not fixed.
                Assert.ThrowsAny<SocketException>(() => new TCPServer(Protocol.Ws, port, typeof(EchoConnection)).Start());
            }
            finally
            {
                l.Stop();
            }
        }

        [Fact]
        public void Telnet_TellsReachableFromClosedPort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var open = ((IPEndPoint)l.LocalEndpoint).Port;
            try
            {
                using (var t = new Telnet("127.0.0.1", open, 3000))
                {
                    Assert.True(t.Connect());
                }
            }
            finally
            {
                l.Stop();
            }
            // Nothing listens on a port that FreePort has just released, so the connect must fail.
            using (var t = new Telnet("127.0.0.1", FreePort(), 3000))
            {
                Assert.False(t.Connect());
            }
        }

        private static bool MakePfx(string pfx)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(pfx));
            var dir = Path.GetDirectoryName(pfx);
            return Run(dir, "req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 3650 -subj /CN=localhost")
                && Run(dir, "pkcs12 -export -in c.pem -inkey k.pem -out wss.pfx -passout pass:telralia -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1")
                && File.Exists(pfx)
                && Delete(Path.Combine(dir, "k.pem")) && Delete(Path.Combine(dir, "c.pem"));
        }

        /// <summary>
        /// Returns true so that it can sit in the &amp;&amp; chain.
        /// </summary>
        private static bool Delete(string file)
        {
            File.Delete(file);
            return true;
        }

        private static bool Run(string dir, string args)
        {
            try
            {
                var psi = new ProcessStartInfo("openssl", args)
                {
                    WorkingDirectory = dir,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true
                };
                using (var p = Process.Start(psi))
                {
                    // Reading stderr before waiting keeps a full pipe from blocking openssl.
                    p.StandardError.ReadToEnd();
                    p.WaitForExit(30000);
                    // If openssl is still running after 30 s, ExitCode throws, and the catch
                    // returns false.
                    return p.ExitCode == 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string ReadHead(Stream s)
        {
            var sb = new StringBuilder();
            // Reads one byte at a time so that nothing past the blank line ending the header is
            // consumed.
            while (!sb.ToString().EndsWith("\r\n\r\n"))
            {
                var b = s.ReadByte();
                Assert.True(b >= 0);
                sb.Append((char)b);
            }
            return sb.ToString();
        }

        private static void WriteFrame(Stream s, bool fin, int op, byte[] payload)
        {
            var mask = new byte[] { 0x12, 0x34, 0x56, 0x78 };
            // 6 = 2 header bytes + 4 mask bytes. Only the 7-bit length form is written, so
            // payloads are limited to 125 bytes.
            var frame = new byte[6 + payload.Length];
            frame[0] = (byte)((fin ? 0x80 : 0) | op);
            // Client frames must be masked, so the mask bit is always set.
            frame[1] = (byte)(0x80 | payload.Length);
            Buffer.BlockCopy(mask, 0, frame, 2, 4);
            for (var i = 0; i < payload.Length; i++)
            {
                // i & 3 cycles through the four mask bytes.
                frame[6 + i] = (byte)(payload[i] ^ mask[i & 3]);
            }
            s.Write(frame, 0, frame.Length);
        }

        private static Tuple<int, byte[]> ReadFrame(Stream s)
        {
            var h = ReadN(s, 2);
            Assert.Equal(0x80, h[0] & 0x80);
            Assert.Equal(0, h[1] & 0x80); // server frames are not masked
            // Only the 7-bit length form is read, which is enough for the short replies in these
            // tests.
            return Tuple.Create(h[0] & 0x0F, ReadN(s, h[1] & 0x7F));
        }

        private static byte[] ReadN(Stream s, int n)
        {
            var buf = new byte[n];
            for (var off = 0; off < n;)
            {
                var r = s.Read(buf, off, n - off);
                Assert.True(r > 0);
                off += r;
            }
            return buf;
        }
    }
}
