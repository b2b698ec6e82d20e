using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using TelraLia.Pub.Utils.helper;

namespace TelraLia.Pub.WebSocketLib.websocket
{
    /// <summary>
    /// 一个 RFC 6455 WebSocket 连接(服务端或客户端一侧). 握手之后调用 OnOpen, 由一个读线程按顺序
    /// 对每条完整的文本消息调用 OnTextMessage, 连接结束时调用一次 OnClose. SendMessage 可在任意线程调用.
    /// </summary>
    public class WebSocketConnection
    {
        private static LoggerHelper logger = new LoggerHelper("WebSocket");

        private const int OpContinuation = 0x0;
        private const int OpText = 0x1;
        private const int OpBinary = 0x2;
        private const int OpClose = 0x8;
        private const int OpPing = 0x9;
        private const int OpPong = 0xA;

        // 主动关闭后等待对方关闭帧的最长时间
        private const int CloseTimeoutMs = 5000;

        /// <summary>
        /// Shared by all connections to draw a fresh mask for each client frame.
        /// </summary>
        private static readonly RandomNumberGenerator maskRandom = RandomNumberGenerator.Create();

        /// <summary>
        /// Throws on invalid bytes instead of substituting U+FFFD, so DeliverText can reject the
        /// message with 1007.
        /// </summary>
        private static readonly UTF8Encoding strictUtf8 = new UTF8Encoding(false, true);

        protected bool bSsl;

        private readonly object sendLock = new object();

        private TcpClient tcp;

        private Stream stream;

        // 客户端一侧发送的帧必须加掩码, 服务端一侧收到的帧必须带掩码
        private bool bClient;

        /// <summary>
        /// Once true, SendFrame refuses every further frame, so nothing follows a close frame.
        /// </summary>
        private volatile bool closeSent;

        /// <summary>
        /// Goes from 0 to 1 once, through Interlocked in Abort, so teardown runs only once.
        /// </summary>
        private int closed;

        /// <summary>
        /// Ensures OnClose is called at most once.
        /// </summary>
        private int closeNotified;

        /// <summary>
        /// Before Run sets this, Close just drops the connection.
        /// </summary>
        private volatile bool opened;

        private Timer closeTimer;

        public WebSocketConnection(bool bWss)
        {
            bSsl = bWss;
        }

        internal bool Wss
        {
            get { return bSsl; }
        }

        internal bool Closed
        {
            get { return closed != 0; }
        }

        /// <summary>
        /// 以一个文本帧发送消息; 连接未建立或已关闭时抛出 IOException.
        /// </summary>
        public void SendMessage(string message)
        {
            // A null message is sent as an empty text frame.
            SendFrame(OpText, Encoding.UTF8.GetBytes(message ?? string.Empty));
        }

        /// <summary>
        /// 发起关闭握手(状态码 1000); 对方未在时限内回应则直接断开. 未建立的连接直接断开.
        /// </summary>
        public void Close()
        {
            if (!opened || Closed)
            {
                Abort();
                return;
            }

            try
            {
                // 0x03 0xE8 is 1000 in big-endian.
                SendFrame(OpClose, new byte[] { 0x03, 0xE8 });
                // If the peer's close frame does not arrive in time, Abort makes ReadFrames fail,
                // and Run's finally still calls OnClose.
                closeTimer = new Timer(o => Abort(), null, CloseTimeoutMs, Timeout.Infinite);
            }
            catch (Exception)
            {
                Abort();
            }
        }

        protected virtual void OnOpen()
        {
        }

        protected virtual void OnClose()
        {
        }

        protected virtual void OnTextMessage(string message)
        {
        }

        /// <summary>
        /// 服务端: 在已接受(wss 时已完成 TLS)的连接上完成握手后运行读循环. 在该连接自己的线程上调用.
        /// </summary>
        internal void RunServer(TcpClient client, Stream s, int handshakeTimeoutMs)
        {
            tcp = client;
            stream = s;
            try
            {
                // Limits the handshake reads. Resetting to 0 afterwards lets frame reads wait
                // indefinitely, so idle connections stay open.
                client.ReceiveTimeout = handshakeTimeoutMs;
                WebSocketHandshake.Accept(s);
                client.ReceiveTimeout = 0;
            }
            catch (Exception ex)
            {
                logger.WriteErrLog(MethodBase.GetCurrentMethod(), "WebSocket握手失败:" + ex.Message, ex);
                Abort();
                return;
            }
            Run();
        }

        /// <summary>
        /// 客户端: 在已连接(wss 时已完成 TLS)的流上完成握手; 失败时断开并抛出异常. 之后由调用方在新线程上调用 Run.
        /// </summary>
        internal void Handshake(TcpClient client, Stream s, string host, int port, int handshakeTimeoutMs)
        {
            tcp = client;
            stream = s;
            // Set before the handshake so every frame this side sends is masked, and frames from
            // the server must be unmasked.
            bClient = true;
            try
            {
                client.ReceiveTimeout = handshakeTimeoutMs;
                WebSocketHandshake.Connect(s, host, port);
                client.ReceiveTimeout = 0;
            }
            catch (Exception)
            {
                // Abort closes the stream and socket; the exception still reaches the caller.
                Abort();
                throw;
            }
        }

        /// <summary>
        /// 读循环: OnOpen, 逐帧读取直到关闭, 最后 OnClose.
        /// </summary>
        internal void Run()
        {
            // Set before OnOpen so a Close called from OnOpen sends a close frame instead of just
            // dropping the connection.
            opened = true;
            try
            {
                try
                {
                    // If OnOpen throws, the error is logged and the read loop still runs.
                    OnOpen();
                }
                catch (Exception ex)
                {
                    logger.WriteErrLog(MethodBase.GetCurrentMethod(), "OnOpen出错:" + ex.Message, ex);
                }

                ReadFrames();
            }
            catch (WebSocketProtocolException ex)
            {
                logger.WriteErrLog(MethodBase.GetCurrentMethod(), "WebSocket协议错误:" + ex.Message, ex);
                try
                {
                    // Status code in big-endian, e.g. 1002 gives 0x03 0xEA.
                    var payload = new byte[] { (byte)(ex.Code >> 8), (byte)ex.Code };
                    // Sending is best effort; the connection is dropped in finally either way.
                    SendFrame(OpClose, payload);
                }
                catch (Exception)
                {
                }
            }
            catch (Exception ex)
            {
                // Read errors after a local Abort are expected and not logged.
                if (!Closed)
                {
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "WebSocket连接中断:" + ex.Message);
                }
            }
            finally
            {
                // Abort runs first, so a SendMessage from OnClose throws IOException instead of
                // writing.
                Abort();
                if (Interlocked.Exchange(ref closeNotified, 1) == 0)
                {
                    try
                    {
                        OnClose();
                    }
                    catch (Exception ex)
                    {
                        logger.WriteErrLog(MethodBase.GetCurrentMethod(), "OnClose出错:" + ex.Message, ex);
                    }
                }
            }
        }

        private void ReadFrames()
        {
            // 8 bytes holds the 64-bit extended length; it is reused for every header part.
            var header = new byte[8];
            // Collects the fragments of one message and is emptied after the final one.
            var message = new MemoryStream();
            // -1 means no fragmented message is in progress.
            var messageOp = -1;

            while (true)
            {
                ReadExactly(header, 2);
                var fin = (header[0] & 0x80) != 0;
                var op = header[0] & 0x0F;
                var masked = (header[1] & 0x80) != 0;
                long length = header[1] & 0x7F;

                // RSV1-3 must be zero, since no extension is negotiated.
                if ((header[0] & 0x70) != 0)
                {
                    throw new WebSocketProtocolException(1002, "未协商的扩展位.");
                }
                // Server-side frames received must be masked, client-side ones must not; so masked
                // must differ from bClient.
                if (masked == bClient)
                {
                    throw new WebSocketProtocolException(1002, bClient ? "服务端的帧不能带掩码." : "客户端的帧必须带掩码.");
                }

                if (length == 126)
                {
                    ReadExactly(header, 2);
                    // 16-bit big-endian; bytes 0x01 0x00 give 256.
                    length = (header[0] << 8) | header[1];
                }
                else if (length == 127)
                {
                    ReadExactly(header, 8);
                    length = 0;
                    for (var i = 0; i < 8; i++)
                    {
                        // 64-bit big-endian. A set top bit makes length negative, which is
                        // rejected below.
                        length = (length << 8) | header[i];
                    }
                }

                // Opcodes 8 and up are control frames. This check runs after the extended length
                // is read, so 126/127 forms are caught too.
                if (op >= OpClose && (!fin || length > 125))
                {
                    throw new WebSocketProtocolException(1002, "控制帧不能分片且不能超过125字节.");
                }
                // The payload array is indexed by int, so anything above int.MaxValue gets 1009.
                if (length < 0 || length > int.MaxValue)
                {
                    throw new WebSocketProtocolException(1009, "帧过大.");
                }

                var mask = new byte[4];
                if (masked)
                {
                    ReadExactly(mask, 4);
                }
                var payload = new byte[length];
                ReadExactly(payload, (int)length);
                if (masked)
                {
                    for (var i = 0; i < payload.Length; i++)
                    {
                        // i & 3 cycles through the four mask bytes, the same as i % 4.
                        payload[i] ^= mask[i & 3];
                    }
                }

                switch (op)
                {
                    case OpContinuation:
                    case OpText:
                    case OpBinary:
                        // A continuation frame needs an open message, and a new text or binary
                        // frame may not start while one is open. Ping and pong between fragments
                        // leave the message intact.
                        if ((op == OpContinuation) != (messageOp >= 0))
                        {
                            throw new WebSocketProtocolException(1002, "分片顺序错误.");
                        }
                        if (op != OpContinuation)
                        {
                            messageOp = op;
                        }
                        message.Write(payload, 0, payload.Length);
                        if (fin)
                        {
                            // Binary messages are assembled and then discarded.
                            if (messageOp == OpText)
                            {
                                DeliverText(message);
                            }
                            message.SetLength(0);
                            messageOp = -1;
                        }
                        break;
                    case OpClose:
                        // 回应对方的关闭帧(带回状态码), 然后结束
                        if (!closeSent)
                        {
                            // Only the two status-code bytes are echoed. When closeSent is already
                            // set, this frame is the peer's reply to Close.
                            SendFrame(OpClose, payload.Length >= 2 ? new[] { payload[0], payload[1] } : new byte[0]);
                        }
                        // Returning ends Run, which aborts and calls OnClose.
                        return;
                    case OpPing:
                        if (!closeSent)
                        {
                            // The pong carries the ping's payload unchanged.
                            SendFrame(OpPong, payload);
                        }
                        break;
                    case OpPong:
                        break;
                    default:
                        throw new WebSocketProtocolException(1002, "未知的操作码:" + op);
                }
            }
        }

        private void DeliverText(MemoryStream message)
        {
            string text;
            try
            {
                // GetBuffer avoids a copy; only the first Length bytes are valid.
                text = strictUtf8.GetString(message.GetBuffer(), 0, (int)message.Length);
            }
            catch (ArgumentException)
            {
                throw new WebSocketProtocolException(1007, "文本消息不是有效的UTF-8.");
            }

            try
            {
                // Runs on the read thread; no further frame is read until it returns.
                OnTextMessage(text);
            }
            catch (Exception ex)
            {
                logger.WriteErrLog(MethodBase.GetCurrentMethod(), "OnTextMessage出错:" + ex.Message, ex);
            }
        }

        private void ReadExactly(byte[] buffer, int count)
        {
            var offset = 0;
            while (offset < count)
            {
                // Read may return fewer bytes than asked, so this loops. A return of 0 means the
                // peer closed.
                var n = stream.Read(buffer, offset, count - offset);
                if (n <= 0)
                {
                    throw new EndOfStreamException("连接已被对方关闭.");
                }
                offset += n;
            }
        }

        private void SendFrame(int op, byte[] payload)
        {
            var len = payload.Length;
            // Header is 2 bytes, plus 2 for lengths 126..65535 or 8 above that, plus 4 for a
            // client mask. A 300-byte client frame gives 2+2+4=8.
            var headerLen = 2 + (len < 126 ? 0 : len <= 0xFFFF ? 2 : 8) + (bClient ? 4 : 0);
            var frame = new byte[headerLen + len];

            // FIN is always set, so each message goes out as a single frame.
            frame[0] = (byte)(0x80 | op);
            var pos = 2;
            if (len < 126)
            {
                frame[1] = (byte)len;
            }
            else if (len <= 0xFFFF)
            {
                frame[1] = 126;
                frame[2] = (byte)(len >> 8);
                frame[3] = (byte)len;
                pos = 4;
            }
            else
            {
                frame[1] = 127;
                for (var i = 0; i < 8; i++)
                {
                    // Big-endian 64-bit length; the upper four bytes are 0 because len is an int.
                    frame[2 + i] = (byte)((long)len >> (56 - 8 * i));
                }
                pos = 10;
            }

            if (bClient)
            {
                frame[1] |= 0x80;
                var mask = new byte[4];
                maskRandom.GetBytes(mask);
                Buffer.BlockCopy(mask, 0, frame, pos, 4);
                pos += 4;
                for (var i = 0; i < len; i++)
                {
                    frame[pos + i] = (byte)(payload[i] ^ mask[i & 3]);
                }
            }
            else
            {
                Buffer.BlockCopy(payload, 0, frame, pos, len);
            }

            // The frame is built outside the lock. The lock only serialises writes, so frames from
            // several threads never interleave.
            lock (sendLock)
            {
                // Checked inside the lock, so no frame can slip in after a close frame or Abort.
                if (stream == null || Closed || closeSent)
                {
                    throw new IOException("WebSocket连接未建立或已关闭.");
                }
                stream.Write(frame, 0, frame.Length);
                stream.Flush();
                if (op == OpClose)
                {
                    closeSent = true;
                }
            }
        }

        /// <summary>
        /// 立即断开底层连接(可重复调用).
        /// </summary>
        private void Abort()
        {
            if (Interlocked.Exchange(ref closed, 1) == 1)
            {
                return;
            }

            // Local copy, because Close assigns closeTimer from another thread.
            var timer = closeTimer;
            if (timer != null)
            {
                timer.Dispose();
            }
            try
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (tcp != null)
                {
                    tcp.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Code is the close status sent to the peer.
        /// </summary>
        private class WebSocketProtocolException : Exception
        {
            public readonly int Code;

            public WebSocketProtocolException(int code, string message)
                : base(message)
            {
                Code = code;
            }
        }
    }
}
