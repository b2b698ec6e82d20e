using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TelraLia.Pub.WebSocketLib.websocket
{
    /// <summary>
    /// RFC 6455 第 4 节的 HTTP 升级握手(服务端与客户端两侧).
    /// </summary>
    internal static class WebSocketHandshake
    {
        /// <summary>
        /// Fixed GUID appended to the key; both sides must use the same value.
        /// </summary>
        private const string Guid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        /// <summary>
        /// Caps the request or response head at about 16 KB, so endless headers fail.
        /// </summary>
        private const int MaxHeadLength = 16384;

        internal static string ComputeAccept(string key)
        {
            using (var sha1 = SHA1.Create())
            {
                // Accept is Base64(SHA-1(key + GUID)). The key is used as received after ReadHead
                // trims it.
                return Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + Guid)));
            }
        }

        /// <summary>
        /// 读取客户端的升级请求并回复 101; 请求不合法时回复 400 并抛出 IOException.
        /// </summary>
        internal static void Accept(Stream stream)
        {
            string firstLine;
            var headers = ReadHead(stream, out firstLine);

            string key;
            // Upgrade and Connection are matched as comma-separated, case-insensitive tokens, so
            // "keep-alive, Upgrade" passes.
            if (!firstLine.StartsWith("GET ", StringComparison.Ordinal)
                || !HeaderContains(headers, "Upgrade", "websocket")
                || !HeaderContains(headers, "Connection", "Upgrade")
                || !headers.TryGetValue("Sec-WebSocket-Key", out key) || key.Length == 0)
            {
                Write(stream, "HTTP/1.1 400 Bad Request\r\nConnection: close\r\nContent-Length: 0\r\n\r\n");
                throw new IOException("非WebSocket握手请求:" + firstLine);
            }

            string version;
            // Only version 13 is accepted. The 426 reply tells the client which version is
            // supported.
            if (!headers.TryGetValue("Sec-WebSocket-Version", out version) || version != "13")
            {
                Write(stream, "HTTP/1.1 426 Upgrade Required\r\nSec-WebSocket-Version: 13\r\nContent-Length: 0\r\n\r\n");
                throw new IOException("不支持的WebSocket版本:" + version);
            }

            Write(stream, "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: "
                + ComputeAccept(key) + "\r\n\r\n");
        }

        /// <summary>
        /// 发送升级请求并校验服务端的 101 应答; 失败抛出 IOException.
        /// </summary>
        internal static void Connect(Stream stream, string host, int port)
        {
            // 16 random bytes give a 24-character Base64 key.
            var nonce = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(nonce);
            }
            var key = Convert.ToBase64String(nonce);

            // The request path is always "/".
            Write(stream, "GET / HTTP/1.1\r\nHost: " + host + ":" + port + "\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Key: "
                + key + "\r\nSec-WebSocket-Version: 13\r\n\r\n");

            string statusLine;
            var headers = ReadHead(stream, out statusLine);
            var parts = statusLine.Split(' ');
            string accept;
            // The status code is the second space-separated field, e.g. "101" in "HTTP/1.1 101
            // Switching Protocols".
            if (parts.Length < 2 || parts[1] != "101")
            {
                throw new IOException("WebSocket握手失败:" + statusLine);
            }
            // Exact, case-sensitive comparison with the value computed from our own key.
            if (!headers.TryGetValue("Sec-WebSocket-Accept", out accept) || accept != ComputeAccept(key))
            {
                throw new IOException("WebSocket握手失败:Sec-WebSocket-Accept不正确.");
            }
        }

        private static bool HeaderContains(Dictionary<string, string> headers, string name, string token)
        {
            string value;
            if (!headers.TryGetValue(name, out value))
            {
                return false;
            }
            foreach (var part in value.Split(','))
            {
                if (string.Equals(part.Trim(), token, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 逐字节读到空行为止, 不会读入其后的帧数据.
        /// </summary>
        private static Dictionary<string, string> ReadHead(Stream stream, out string firstLine)
        {
            var buffer = new MemoryStream();
            while (true)
            {
                var b = stream.ReadByte();
                if (b < 0)
                {
                    throw new EndOfStreamException("握手过程中连接被关闭.");
                }
                buffer.WriteByte((byte)b);
                var len = buffer.Length;
                // The head ends only at CRLF CRLF; bare LF line endings are not recognised.
                if (len >= 4 && b == '\n')
                {
                    var data = buffer.GetBuffer();
                    if (data[len - 2] == '\r' && data[len - 3] == '\n' && data[len - 4] == '\r')
                    {
                        break;
                    }
                }
                if (len > MaxHeadLength)
                {
                    throw new IOException("握手数据过长.");
                }
            }

            var lines = Encoding.UTF8.GetString(buffer.GetBuffer(), 0, (int)buffer.Length)
                .Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            firstLine = lines.Length > 0 ? lines[0] : string.Empty;

            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var i = 1; i < lines.Length; i++)
            {
                var colon = lines[i].IndexOf(':');
                // Lines without a colon, or starting with one, are skipped.
                if (colon <= 0)
                {
                    continue;
                }
                var name = lines[i].Substring(0, colon).Trim();
                var value = lines[i].Substring(colon + 1).Trim();
                string old;
                // Repeated headers are joined with ", ", so HeaderContains sees the tokens from
                // all of them.
                headers[name] = headers.TryGetValue(name, out old) ? old + ", " + value : value;
            }
            return headers;
        }

        private static void Write(Stream stream, string text)
        {
            // Encoding.ASCII turns non-ASCII characters into '?', e.g. in host.
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }
}
