using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.SW.Common.LoggerUtility;
using MITEVEX.Interface;
using Newtonsoft.Json.Linq;

namespace Microsoft.SW.CommunicationServices
{
    /// <summary>
    /// 本地组件(WebSocket)协议适配器: 每次发送连接一次, 发出一条消息({_id,_method,args}),
    /// 跳过开连接的问候和其他消息, 返回_id与_method相同的那条回复(文本).
    /// </summary>
    [Export("WebSocketAdapter", typeof(IProtocolAdapter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class WebSocketProtocolAdapter : IProtocolAdapter
    {
        static readonly string BASE_ADDRESS = "BaseAddress";
        static readonly string TIME_OUT = "TimeOut";

        public string BaseAddress
        {
            get;
            private set;
        }

        /// <summary>
        /// 等待回复的秒数, 默认120
        /// </summary>
        public int TimeOut
        {
            get;
            private set;
        }

        public void Init(Dictionary<string, string> pars)
        {
            string value;
            // With no BaseAddress, Send logs and returns null.
            BaseAddress = pars != null && pars.TryGetValue(BASE_ADDRESS, out value) ? value : null;
            int seconds;
            // Missing, non-numeric or non-positive values give 120.
            TimeOut = pars != null && pars.TryGetValue(TIME_OUT, out value) && int.TryParse(value, out seconds) && seconds > 0 ? seconds : 120;
        }

        public object Send<R>(string transactionId, object data, Dictionary<string, string> reqHeader, ref Dictionary<string, string> rspHeader)
        {
            if (string.IsNullOrEmpty(BaseAddress) || data == null)
            {
                LogHelper.Log<WebSocketProtocolAdapter>(string.Format("{0}没有本地组件地址或请求数据", transactionId), LogCategory.Exception);
                return null;
            }
            // Sent as its ToString text, so either a JSON string or a JObject works.
            string message = data.ToString();
            try
            {
                // Parsed only to read _id and _method for matching; the original text is what gets
                // sent.
                JObject request = JObject.Parse(message);
                // One token covers connect, send and all receives, so TimeOut bounds the whole
                // exchange, not each step. When it expires, Wait or Result throws into the catch
                // below.
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(TimeOut)))
                using (var socket = new ClientWebSocket())
                {
                    socket.ConnectAsync(new Uri(BaseAddress), cts.Token).Wait();
                    socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, cts.Token).Wait();
                    // Skips the greeting and unrelated messages. It ends on a match, a close, an
                    // exception or the timeout.
                    while (true)
                    {
                        string reply = Receive(socket, cts.Token);
                        if (reply == null)
                        {
                            LogHelper.Log<WebSocketProtocolAdapter>(string.Format("本地组件{0}在回复{1}前关闭了连接", BaseAddress, request["_method"]), LogCategory.Exception);
                            return null;
                        }
                        // A reply that is not JSON throws and ends the call with null instead of
                        // being skipped.
                        JObject answer = JObject.Parse(reply);
                        // Both must match. DeepEquals compares type as well, so _id 1 and "1"
                        // differ.
                        if (JToken.DeepEquals(answer["_id"], request["_id"]) && JToken.DeepEquals(answer["_method"], request["_method"]))
                        {
                            // Closed only after a match; the other paths leave it to Dispose.
                            Close(socket);
                            return reply;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Log<WebSocketProtocolAdapter>(string.Format("调用本地组件{0}发生异常：{1}", BaseAddress, e), LogCategory.Exception);
            }
            // Every failure is logged and turns into null; nothing is thrown to the caller.
            return null;
        }

        public object Send<R>(string transactionId, object data)
        {
            // The response headers are never filled.
            Dictionary<string, string> dummyRspHeader = null;
            return Send<R>(transactionId, data, null, ref dummyRspHeader);
        }

        public Task<object> SendAsync<R>(string transactionId, object data)
        {
            // Runs the blocking Send on a task; the timeout still comes from TimeOut.
            return Task.Factory.StartNew<object>(() => Send<R>(transactionId, data), TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// 一条完整的文本消息; 连接关闭时为null.
        /// </summary>
        private static string Receive(ClientWebSocket socket, CancellationToken token)
        {
            // Reads 8 KB at a time; longer messages are assembled until EndOfMessage.
            var buffer = new ArraySegment<byte>(new byte[8192]);
            using (var text = new MemoryStream())
            {
                WebSocketReceiveResult result;
                do
                {
                    result = socket.ReceiveAsync(buffer, token).Result;
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        return null;
                    }
                    text.Write(buffer.Array, 0, result.Count);
                }
                while (!result.EndOfMessage);
                // Decoded only once the whole message is in, so a UTF-8 character split across
                // reads stays intact.
                return Encoding.UTF8.GetString(text.ToArray());
            }
        }

        private static void Close(ClientWebSocket socket)
        {
            try
            {
                // Sends the close frame and waits at most a second; the server's reply close is
                // not awaited.
                socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(1000);
            }
            catch (Exception)
            {
                // 回复已收到, 关闭失败不影响结果
            }
        }
    }
}
