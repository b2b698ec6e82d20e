/*
 * Sends transaction requests over HTTP(S) and is exported through MEF as an IProtocolAdapter under
 * the contract name "HttpAdapter". Init reads the base address, the verb and a cookie flag from a
 * parameter dictionary, using the data layer's ServerAdress when no address is given, and may seed
 * the cookie container with JSESSIONID cookies from the data layer. Send joins the base address
 * with the route table's URI for a transaction and blocks until the reply arrives. A redirect to a
 * cas/login path raises a timeout event; otherwise the body is read as a Stream, a byte array or a
 * string, as R asks. Init should run before Send, since Send takes its verb from Method, which
 * only Init sets.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Dynamic;

using MITEVEX.Interface;

using Microsoft.SW.Common.LoggerUtility;
using Microsoft.SW.Common.JsonUtility;
using Microsoft.SW.Event.CommunicationServices;
using Microsoft.SW.Event;
using Microsoft.SW.Frame;
using System.IO;

namespace Microsoft.SW.CommunicationServices
{
    /// <summary>
    /// NonShared gives each import its own instance, and so its own HttpClient and cookie
    /// container.
    /// </summary>
    [Export("HttpAdapter", typeof(IProtocolAdapter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class HttpProtocolAdapter : IProtocolAdapter
    {
        /// <summary>
        /// Keys looked up in the dictionary passed to Init.
        /// </summary>
        static readonly string BASE_ADDRESS = "BaseAddress";
        static readonly string HTTP_METHOD = "Method";
        static readonly string USE_COOKIES = "UseCookies";

        HttpClientHandler _Handler;
        HttpClient _Client;

        public string BaseAddress
        {
            get;
            private set;
        }
        public HttpMethod Method
        {
            get;
            private set;
        }

        [Import("DataLayer", typeof(DynamicObject))]
        public DynamicObject DataLayer
        {
            set;
            get;
        }

        public HttpProtocolAdapter()
        {
            // The handler's container holds the cookies Init adds and any cookies the server sets,
            // and it sends them back on every later request from this instance.
            _Handler = new WebRequestHandler()
            {
                UseCookies = true,
                CookieContainer = new CookieContainer()
            };
            _Client = new HttpClient(_Handler);
            _Client.DefaultRequestHeaders.Add("KeepAlive", "true");
            _Client.DefaultRequestHeaders.Add("ContentType", "application/json");
        }

        public void Init(Dictionary<string, string> pars)
        {
            this.BaseAddress = GetBaseAddress(pars);
            this.Method = GetHttpMethod(pars);

            if (GetUseCookies(pars))
            {
                // The scheme is added because the Uri constructor needs an absolute address to
                // build the cookie domain from.
                var cookies = GetCookies(new Uri(AddScheme(BaseAddress)));
                _Handler.CookieContainer.Add(cookies);
            }
        }

        /// <summary>
        /// Returns null when the transaction has no route or the exchange throws. rspHeader is
        /// filled only when the caller passes a non-null dictionary.
        /// </summary>
        public object Send<R>(string transactionId, object data, Dictionary<string, string> reqHeader, ref Dictionary<string, string> rspHeader)
        {
            string reqUri = GetRequestAddress(transactionId);
            if (string.IsNullOrEmpty(reqUri))
            {
                return null;
            }
            var request = new HttpRequestMessage();
            request.Method = this.Method;
            if (HttpMethod.Get == this.Method)
            {
                // For GET, the output of JsonBuilder.ToHttpQueryString for data is appended
                // directly after the route URI, and no body is sent.
                request.RequestUri = new Uri(reqUri + JsonBuilder.ToHttpQueryString(data));
            }
            else
            {
                LogHelper.Log<CommunicationService>(string.Format("发往{0}的Http(s)请求传入参数的数据类型为:{1}", reqUri, data.GetType().ToString()));
                request.RequestUri = new Uri(reqUri);
                // A byte array is sent as is, a stream is read in 20480-byte chunks, and anything
                // else is sent as its ToString() text marked as UTF-8 JSON.
                if (data is byte[])
                {
                    request.Content = new ByteArrayContent((byte[])data);
                }
                else if (data is System.IO.Stream)
                {
                    request.Content = new StreamContent((System.IO.Stream)data, 20480);//缓存20Kb
                }
                else
                {
                    request.Content = new StringContent(data.ToString(), Encoding.UTF8, "application/json");
                }
            }
            LogHelper.Log<CommunicationService>(string.Format("{0}请求数据：", reqUri) + Convert.ToString(data));
            if (reqHeader != null && reqHeader.Count > 0)
            {
                LogHelper.Log<CommunicationService>(string.Format("{0}Request请求头：", reqUri) + reqHeader.ToString());
                foreach (var kvp in reqHeader)
                {
                    request.Headers.Add(kvp.Key, kvp.Value);
                }
            }
            try
            {
                var task = _Client.SendAsync(request);
                // Blocks the calling thread. A failed send surfaces from Wait as an exception,
                // which the catch below logs.
                task.Wait();

                var rsp = task.Result;
                object result = null;
                bool bSkip = false;
                // A final request URI that differs from reqUri and has cas/login in its path is
                // treated as an expired login. A GET with a query string always differs from
                // reqUri, so for GET only the path test decides.
                if (!request.RequestUri.Equals(reqUri)
                    && request.RequestUri.AbsolutePath.Contains("cas/login"))
                {
                    var tipMsg = "当前用户登录已超时";
                    // This JSON string is returned whatever R is, so callers asking for a Stream
                    // or a byte array also get a string here.
                    result = "{\"resultFlag\":\"0\",\"failCode\":\"C16\",\"failInfo\":\"" + tipMsg + "\",\"retData\":null}";
                    var userCookieTimeoutData = new UserCookieTimeoutData()
                    {
                        IsStopJob = true,
                        TipMsg = tipMsg
                    };
                    EventAggregatorRepository.EventAggregator.GetEvent<UserCookieTimeoutEvent>().Publish(userCookieTimeoutData);
                    bSkip = true;
                }
                else
                {
                    LogHelper.Log<CommunicationService>(string.Format("发往{0}的Http(s)请求的返回状态码(StatusCode)是:{1} ,返回值类型需求:{2}", reqUri, rsp.StatusCode, typeof(R)));

                    // R only chooses how the body is read. A non-success status still returns its
                    // body, and it is logged as a failure below.
                    if (typeof(R) == typeof(Stream))
                    {
                        result = rsp.Content?.ReadAsStreamAsync()?.Result;
                    }
                    else if (typeof(R) == typeof(byte[]))
                    {
                        result = rsp.Content?.ReadAsByteArrayAsync()?.Result;
                    }
                    else
                    {
                        result = rsp.Content?.ReadAsStringAsync()?.Result;
                    }
                }
                LogHelper.Log<CommunicationService>(string.Format("{0}服务端返回结果【{1}】：{2}", reqUri, (rsp.IsSuccessStatusCode && !bSkip) ? "成功" : "失败", result));
                // Only rsp.Headers are copied, not the content headers. Each header name gets its
                // first non-null value, which overwrites any entry the caller already had.
                if (rspHeader != null && rsp.Headers != null)
                {
                    LogHelper.Log<CommunicationService>(string.Format("{0}Response响应头：", reqUri) + rsp.Headers.ToString());
                    foreach (var kvp in rsp.Headers)
                    {
                        foreach (var v in kvp.Value)
                        {
                            if (v != null)
                            {
                                rspHeader[kvp.Key] = v;
                                break;
                            }
                        }
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                // Only failures inside the try reach this handler. The URI and content building
                // above it run outside the try. Here the error is logged, and the method returns
                // null.
                LogHelper.Log<CommunicationService>(string.Format("调用{0}服务端接口发生异常：{1}", reqUri, e.ToString()), LogCategory.Exception);
            }
            return null;
        }

        public object Send<R>(string transactionId, object data)
        {
            // Passing null skips both the request-header loop and the response-header copy.
            Dictionary<string, string> dummyRspHeader = null;
            return Send<R>(transactionId, data, null, ref dummyRspHeader);
        }

        public Task<object> SendAsync<R>(string transactionId, object data)
        {
            // The synchronous Send runs on a thread-pool task and holds that thread for the whole
            // exchange.
            return Task.Factory.StartNew<object>(() => Send<R>(transactionId, data), TaskCreationOptions.PreferFairness);
        }

        private string GetBaseAddress(Dictionary<string, string> pars)
        {
            string value;
            // If the key is missing, the address is read through dynamic dispatch from the data
            // layer's ServerAdress member. GetRequestAddress repeats this fallback when the stored
            // value is empty.
            return pars.TryGetValue(BASE_ADDRESS, out value) ? value : (string)((dynamic)DataLayer).ServerAdress;
        }

        private HttpMethod GetHttpMethod(Dictionary<string, string> pars)
        {
            // Any value other than "POST", ignoring case, gives GET. For example, "PUT" gives GET.
            if (pars == null || pars.Count == 0)
            {
                return HttpMethod.Get;
            }
            string method;
            if (pars.TryGetValue(HTTP_METHOD, out method) && "POST".Equals(method, StringComparison.CurrentCultureIgnoreCase))
            {
                return HttpMethod.Post;
            }
            return HttpMethod.Get;
        }

        private bool GetUseCookies(Dictionary<string, string> pars)
        {
            if (pars == null || pars.Count == 0)
            {
                return false;
            }
            string use;
            // Only "true", ignoring case, turns cookie seeding on.
            return pars.TryGetValue(USE_COOKIES, out use) && "TRUE".Equals(use, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// An address without a scheme, such as a bare host from the data layer, gets "http://".
        /// </summary>
        private static string AddScheme(string address)
        {
            if (!string.IsNullOrEmpty(address) && !address.StartsWith("http") && !address.StartsWith("https"))
            {
                address = "http://" + address;
            }
            return address;
        }

        private string GetRequestAddress(string transactionId)
        {
            // An empty or null stored address falls back to the data layer at request time, so a
            // server change there takes effect without a new Init.
            string address = BaseAddress;
            if (string.IsNullOrEmpty(address))//如果协议适配器中没有BaseAddress，则使用系统中设置的服务器Address属性
            {
                address = (string)((dynamic)DataLayer).ServerAdress;
            }

            address = AddScheme(address);
            // An unknown transaction under the "SW" route set is logged and makes Send return null
            // without any network call.
            var trans = RouteTable.GetTransaction("SW", transactionId);
            if (trans == null)
            {
                LogHelper.Log<CommunicationService>(string.Format("获取{0}的配置失败", transactionId));
                return null;
            }
            else
            {
                return string.Format("{0}/{1}", address.TrimEnd(new char[] { '/' }), trans.URI);
            }
        }

        private CookieCollection GetCookies(Uri reqUri)
        {
            var cookies = new CookieCollection();
            // Cookies is read through dynamic dispatch as one "name=value; name=value" string. A
            // null or empty string yields an empty collection.
            var oCookies = ((dynamic)DataLayer).Cookies;
            if (string.IsNullOrEmpty(oCookies))
            {
                return cookies;
            }
            // Only pairs whose name contains JSESSIONID are kept. Only the first '=' separates
            // name and value, so a value that itself contains '=' is kept whole.
            string[] dotCookies = oCookies.Split(';');
            foreach (var dotCookie in dotCookies)
            {
                if (!dotCookie.Contains("="))
                {
                    continue;
                }
                var pair = dotCookie.Split(new char[] { '=' }, 2);
                if (pair.Length != 2)
                {
                    continue;
                }
                // The name test ignores case, so "jsessionid" also matches, but the cookie keeps
                // its trimmed original name. For "JSESSIONID=abc; path=/", only JSESSIONID=abc is
                // added.
                if (pair[0].Trim().ToUpper().Contains("JSESSIONID"))
                {
                    var cookie = new Cookie(pair[0].Trim(), pair[1].Trim());
                    // The domain is the request host without the port, so the cookie goes with
                    // every request this client sends to that host.
                    cookie.Domain = reqUri.DnsSafeHost;
                    cookies.Add(cookie);
                }
            }
            return cookies;
        }
    }
}
