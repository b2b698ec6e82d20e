// Stand-in for the business server and its file server: a plain HTTP/1.1 server on 127.0.0.1 that
// hands each request to its route (Routes.cs), one request per connection.
// Not HttpListener: Mono's HttpListener answers 411 to a POST without Content-Length, which is what
// Mono's HttpWebRequest sends for a POST without body (009's fn=1004 offset request); a real server
// takes such a request as having an empty body, and so does this one.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SwServer
{
    public class HttpServer
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        private static readonly Encoding Utf8 = new UTF8Encoding(false, true);

        private readonly TcpListener listener;

        private readonly IDictionary<string, Action<HttpContext>> routes;

        /// <summary>
        /// The server's data folder: &lt;program folder&gt;data
        /// </summary>
        public static string DataDir
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"); }
        }

        public HttpServer(int port, IDictionary<string, Action<HttpContext>> routes)
        {
            this.routes = routes;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            listener.Start();
            Thread thread = new Thread(Loop);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Loop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                Thread thread = new Thread(() => Serve(client));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    BufferedStream input = new BufferedStream(stream);
                    HttpContext context = ReadRequest(input);
                    if (context == null)
                    {
                        return;
                    }
                    if ("100-continue".Equals(context.Request.Headers["Expect"], StringComparison.OrdinalIgnoreCase))
                    {
                        Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                    }
                    Dispatch(context);
                    // 未读完的请求数据读掉, 再回答
                    context.Request.InputStream.CopyTo(Stream.Null);
                    WriteResponse(stream, context.Response);
                }
                catch (Exception e)
                {
                    Log("connection: {0}", e.Message);
                }
            }
        }

        private void Dispatch(HttpContext context)
        {
            HttpRequest request = context.Request;
            try
            {
                Action<HttpContext> route;
                if (routes.TryGetValue(request.Url.AbsolutePath, out route))
                {
                    route(context);
                }
                else
                {
                    Log("{0} {1} -> 404", request.HttpMethod, request.Url.AbsolutePath);
                    context.Response.StatusCode = 404;
                }
            }
            catch (Exception e)
            {
                Log("{0} {1} -> 500 {2}", request.HttpMethod, request.Url.AbsolutePath, e.Message);
                context.Response = new HttpResponse();
                context.Response.StatusCode = 500;
            }
        }

        /// <summary>
        /// Request line and headers; the body is Content-Length bytes, none
        /// without it. Null when the connection closed first.
        /// </summary>
        private static HttpContext ReadRequest(Stream input)
        {
            string line = ReadLine(input);
            if (string.IsNullOrEmpty(line))
            {
                return null;
            }
            string[] parts = line.Split(' ');
            if (parts.Length < 3)
            {
                throw new IOException("bad request line: " + line);
            }
            HttpRequest request = new HttpRequest();
            request.HttpMethod = parts[0];
            while (!string.IsNullOrEmpty(line = ReadLine(input)))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    request.Headers.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
                }
            }
            if (line == null)
            {
                return null;
            }
            // HttpListener reads chunked request bodies, but this stub rejects any
            // Transfer-Encoding. The exception reaches Serve, which logs it and closes the
            // connection without sending an answer.
            if (request.Headers["Transfer-Encoding"] != null)
            {
                throw new IOException("Transfer-Encoding not supported");
            }
            request.Url = new Uri("http://" + (request.Headers["Host"] ?? "127.0.0.1") + parts[1]);
            foreach (string pair in request.Url.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] nv = pair.Split(new[] { '=' }, 2);
                // Uri.UnescapeDataString leaves '+' as it is. HttpListenerRequest.QueryString
                // decodes '+' to a space, so a value sent with '+' for a space reaches the routes
                // differently here.
                request.QueryString.Add(Uri.UnescapeDataString(nv[0]), nv.Length > 1 ? Uri.UnescapeDataString(nv[1]) : "");
            }
            long length;
            long.TryParse(request.Headers["Content-Length"], out length);
            request.ContentLength64 = length;
            request.InputStream = new BodyStream(input, length);
            HttpContext context = new HttpContext();
            context.Request = request;
            return context;
        }

        /// <summary>
        /// One line without its CRLF; null at the end of the stream.
        /// </summary>
        private static string ReadLine(Stream input)
        {
            MemoryStream line = new MemoryStream();
            int b;
            while ((b = input.ReadByte()) >= 0)
            {
                if (b == '\n')
                {
                    byte[] bytes = line.ToArray();
                    int n = bytes.Length > 0 && bytes[bytes.Length - 1] == '\r' ? bytes.Length - 1 : bytes.Length;
                    return Text(bytes, n);
                }
                line.WriteByte((byte)b);
            }
            return null;
        }

        /// <summary>
        /// One char per byte (ISO-8859-1), as HttpWebRequest on Windows writes headers; Mono's
        /// HttpWebRequest writes those chars as UTF-8, which is read back to the same chars.
        /// </summary>
        private static string Text(byte[] bytes, int count)
        {
            try
            {
                string utf8 = Utf8.GetString(bytes, 0, count);
                foreach (char c in utf8)
                {
                    if (c > 0xFF)
                    {
                        return Latin1.GetString(bytes, 0, count);
                    }
                }
                return utf8;
            }
            catch (DecoderFallbackException)
            {
                return Latin1.GetString(bytes, 0, count);
            }
        }

        private static void WriteResponse(Stream stream, HttpResponse response)
        {
            byte[] body = response.OutputStream.ToArray();
            StringBuilder head = new StringBuilder();
            head.Append("HTTP/1.1 ").Append(response.StatusCode).Append(' ')
                .Append(((HttpStatusCode)response.StatusCode).ToString()).Append("\r\n");
            foreach (string name in response.Headers)
            {
                head.Append(name).Append(": ").Append(response.Headers[name]).Append("\r\n");
            }
            if (response.ContentType != null)
            {
                head.Append("Content-Type: ").Append(response.ContentType).Append("\r\n");
            }
            head.Append("Content-Length: ").Append(body.Length).Append("\r\n");
            head.Append("Connection: close\r\n\r\n");
            Write(stream, head.ToString());
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Latin1.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        public static void Log(string format, params object[] args)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff ") + string.Format(format, args));
        }

        /// <summary>
        /// The request body: at most Content-Length bytes of the connection.
        /// </summary>
        private class BodyStream : Stream
        {
            private readonly Stream input;

            private long left;

            public BodyStream(Stream input, long length)
            {
                this.input = input;
                left = length;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (left <= 0)
                {
                    return 0;
                }
                int n = input.Read(buffer, offset, (int)Math.Min(count, left));
                if (n <= 0)
                {
                    throw new IOException("connection closed with " + left + " bytes of the body missing");
                }
                left -= n;
                return n;
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
            public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        }
    }

    /// <summary>
    /// One request and its answer, named as HttpListener names them.
    /// </summary>
    public class HttpContext
    {
        public HttpRequest Request { get; set; }

        public HttpResponse Response { get; set; } = new HttpResponse();
    }

    public class HttpRequest
    {
        public string HttpMethod { get; set; }

        public Uri Url { get; set; }

        /// <summary>
        /// Header values as sent, each byte one char (ISO-8859-1; see Text).
        /// </summary>
        public NameValueCollection Headers { get; } = new NameValueCollection(StringComparer.OrdinalIgnoreCase);

        public NameValueCollection QueryString { get; } = new NameValueCollection();

        public long ContentLength64 { get; set; }

        public Stream InputStream { get; set; }
    }

    public class HttpResponse
    {
        public int StatusCode { get; set; } = 200;

        public string ContentType { get; set; }

        /// <summary>
        /// Header values are written one byte per char (ISO-8859-1).
        /// </summary>
        public NameValueCollection Headers { get; } = new NameValueCollection();

        /// <summary>
        /// The body, sent with its Content-Length once the route returns.
        /// </summary>
        public MemoryStream OutputStream { get; } = new MemoryStream();

        public void AddHeader(string name, string value)
        {
            Headers[name] = value;
        }
    }
}
