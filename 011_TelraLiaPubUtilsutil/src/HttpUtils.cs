/*
 * Sends HTTP requests through WebRequest and writes their bodies by hand. HttpDownload folds
 * parameters into the query string for GET or HEAD, attaches cookies parsed from a "name=value;
 * ..." string, and returns the response bytes, or an empty array with the reason in errMsg.
 * HttpRequest, and HttpPost on top of it, write a multipart body when any key starts with
 * "[file]:" and a URL-encoded form body otherwise. They then return the reply as text, as a value
 * from JSON.decode, or as bytes from IOStreamUtils.ToBytes. Both body writers skip null values,
 * send non-file, non-string values as Newtonsoft.Json text under a "__Json_." prefixed name, and
 * write all text as UTF-8; the Build methods run the same writers into a MemoryStream.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using TelraLia.Pub.Utils.helper;

namespace TelraLia.Pub.Utils.util
{
    /// <summary>
    /// HTTP通用工具类
    /// </summary>
    public static class HttpUtils
    {
        /**
         * LoggerHelper的实例
         */
        private static LoggerHelper logger = new LoggerHelper("Utils");

        /// <summary>
        /// 从指定URL中下载资源并返回資源字节数组
        /// </summary>
        /// <param name="url">目标URL地址,例如 http://127.0.0.1:8080/test?id=100</param>
        /// <param name="Method">http方法: GET | POST</param>
        /// <param name="cookies">Cookies内容,默认为null,如果在获取远程数据时要使用到Cookie,可以传递这个参数</param>        
        /// <param name="reqParams">附加的参数,不需要将附加参数编码到URL，默认为null</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns>返回资源的字节流，下载失败返回长度为0的数组</returns>
        public static byte[] HttpDownload(string url, string Method, string cookies, IDictionary<string, object> reqParams, ref string errMsg)
        {
            // A null or empty method becomes GET, and any other value is passed on as given.
            // Parameters are appended to the URL only for GET or HEAD, compared ignoring case;
            // with any other method the entries of reqParams are not sent.
            if (Method == null || string.IsNullOrEmpty(Method)) Method = "GET";
            if (reqParams != null && reqParams.Count > 0 && ("GET".Equals(Method, StringComparison.CurrentCultureIgnoreCase) || ("HEAD".Equals(Method, StringComparison.CurrentCultureIgnoreCase))))
            {
                foreach (KeyValuePair<string, object> kv in reqParams)
                {
                    // Each pair adds "?" while the URL has no query yet and "&" after that, with
                    // no URL encoding; a null value gives an empty string. For example a URL
                    // ending in "/t" with id=100 and n="a" becomes ".../t?id=100&n=a".
                    url += (url.Contains("?") ? "&" : "?");
                    url = url + kv.Key + "=" + Convert.ToString(kv.Value);
                }
            }
            else
            {
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "没传递额外的参数.");
            }

            // The request is built from the URL after the parameters were added, and the cookie
            // domain below is taken from that same URL.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = Method;
            if (cookies != null && !string.IsNullOrEmpty(cookies))
            {
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "使用Cookies:" + cookies);
                //设置登录系统后的会话Cookies
                CookieContainer cc = new CookieContainer();

                Uri url1 = new Uri(url);
                // The cookie string is split on ';' into name=value pieces, each trimmed, and
                // every cookie gets the request host as its Domain so the container sends it with
                // this request; "a=1; sid=xyz" adds cookies a and sid.
                string[] sessionKVStrs = cookies.Split(';');
                string[] tmpStrs;
                foreach (string strTmp in sessionKVStrs)
                {
                    // Only the first "=" separates name and value, so a value that itself
                    // contains "=" is kept whole.
                    tmpStrs = strTmp.Trim().Split(new char[] { '=' }, 2);
                    Cookie ck = new Cookie(tmpStrs[0].Trim(), tmpStrs[1].Trim());
                    ck.Domain = url1.Host;
                    cc.Add(ck);
                }
                request.CookieContainer = cc;
            }
            else
            {
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "不使用Cookies");
            }

            // Only failures inside this try become an errMsg plus an empty array; errors from
            // WebRequest.Create, new Uri or the cookie parsing above are thrown to the caller.
            try
            {
                HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse();
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "httpWebResponse.StatusCode=" + httpWebResponse.StatusCode);
                // Only status 200 returns content; another status that GetResponse returns without
                // throwing, such as 204, gives an empty array and a message naming the status.
                if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                {
                    //下载到内存
                    byte[] resDatas;
                    using (Stream responseStream = httpWebResponse.GetResponseStream())
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            //以读取响应流的方式获取资源的内容
                            byte[] buffer = new byte[2048];
                            // Read may deliver fewer bytes than the buffer holds, so only count
                            // bytes are written each pass and the loop stops when Read returns 0;
                            // a 5000-byte body may arrive as 2048, 2048 and 904.
                            int count = responseStream.Read(buffer, 0, buffer.Length);
                            while (count > 0)
                            {
                                ms.Write(buffer, 0, count);
                                count = responseStream.Read(buffer, 0, buffer.Length);
                            }
                            ms.Flush();
                            resDatas = ms.ToArray();
                        }
                        // errMsg is cleared on success, so callers can test it as well as the
                        // array length; an empty body also returns a zero-length array here.
                        errMsg = String.Empty;
                        return resDatas;
                    }
                }
                else
                {
                    errMsg = "从" + url + "下载文件,服务器返回的HttpResponse状态码为:" + httpWebResponse.StatusCode;
                    // This response is not inside a using block, so it is closed here to release
                    // the connection.
                    httpWebResponse.Close();
                    return new byte[0];
                }
            }
            catch (Exception ex)
            {
                WebException wex = ex as WebException;
                // An HTTP error status arrives as a WebException carrying the response, which is
                // closed here; other exceptions have no response to close.
                if (wex != null && wex.Response != null) wex.Response.Close();
                errMsg = "从" + url + "下载文件报错:" + ex.Message;
                return new byte[0];
            }
        }

        /// <summary>
        /// 发送HTTP请求
        /// </summary>
        /// <param name="url">请求的URL</param>        
        /// <param name="reqMethod">http method 默认为POST</param>
        /// <param name="headers">http headers</param>
        /// <param name="reqParams">请求的参数</param>
        /// <param name="retType">指定返回类型,可选值有 "text","string","json","stream"，默认值为null,相当于 "stream"</param>
        /// <returns>根据retType参数的值返回对应的类型,如果retType不是有效的值,但返回为字节数组,retType的有效值为 Text,string,stream,json,照应第二个参数的说明</returns>
        public static object HttpRequest(string url, string reqMethod, IDictionary<string, string> headers, IDictionary<string, object> reqParams, string retType)
        {
            WebRequest req = WebRequest.Create(url);
            // A null method defaults to POST. Headers are copied through the indexer, each key set
            // to its dictionary value.
            req.Method = reqMethod == null ? "POST" : reqMethod;
            if (headers != null)
            {
                foreach (string hKey in headers.Keys)
                    req.Headers[hKey] = headers[hKey];
            }

            // The request stream is opened before GetResponse whatever the method, and the body is
            // complete once this using block disposes the stream.
            using (Stream os = req.GetRequestStream())
            {
                if (HasFileParameter(reqParams))
                {
                    // The boundary is a run of dashes plus the current tick count, so it changes
                    // between calls; the same string goes into ContentType and into every
                    // delimiter the writer emits.
                    string boundary = "---------------------------" + DateTime.Now.Ticks + "";
                    req.ContentType = "multipart/form-data; boundary=" + boundary;
                    WriteMultipartRequestBody(os, boundary, reqParams);
                }
                else
                {
                    // Without file parameters the body is name=value pairs joined by '&', with
                    // values percent-encoded by UrlEncode.
                    req.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
                    WriteFormDataRequestBody(os, reqParams);
                }
            }

            using (WebResponse res = req.GetResponse())
            {
                using (Stream iStream = res.GetResponseStream())
                {
                    // retType is matched case-sensitively: "text", "string" and "json" read the
                    // body as UTF-8 text, and "json" also parses it, so a JSON object comes back
                    // as IDictionary<string, object> and an array as object[]. Any other value,
                    // including null, "stream" or "Text", falls through to the byte array below.
                    if (retType != null)
                    {
                        switch (retType)
                        {
                            case "text":
                            case "string":
                            case "json":
                                using (StreamReader reader = new StreamReader(iStream, Encoding.UTF8))
                                {
                                    object responseValue = reader.ReadToEnd();
                                    if ("json".Equals(retType)) { responseValue = JSON.decode<object>((string)responseValue); }
                                    return responseValue;
                                }
                        }
                    }

                    return IOStreamUtils.ToBytes(iStream);
                }
            }
        }

        /// <summary>
        /// 发送HTTP POST请求
        /// </summary>
        /// <param name="url">请求的URL</param>        
        /// <param name="headers">http headers</param>
        /// <param name="reqParams">请求的参数</param>
        /// <param name="retType">请求的类型,可选值有 "text","string","json","stream"，默认值为null,相当于 "stream"</param>
        /// <returns>根据retType参数的值返回对应的类型,如果retType不是有效的值,但返回为字节数组,retType的有效值为 Text,string,stream,json,照应第二个参数的说明</returns>
        public static object HttpPost(string url, IDictionary<string, string> headers, IDictionary<string, object> reqParams
            , string retType)
        {
            // Same as HttpRequest with the method fixed to POST.
            return HttpRequest(url, "POST", headers, reqParams, retType);
        }

        //multipart内容格式
        private static byte[] MultipartBodyDisposition1 = Encoding.UTF8.GetBytes("Content-Disposition: form-data; name=\"");
        /// <summary>
        /// With the Disposition prefix above, these byte arrays build a file part header: name="f",
        /// then ; filename="a.txt", then the octet-stream Content-Type line.
        /// </summary>
        private static byte[] MultipartBodyDisposition2 = Encoding.UTF8.GetBytes("; filename=\"");
        private static byte[] MultipartBodyDisposition3 = Encoding.UTF8.GetBytes("Content-Type: application/octet-stream");
        /// <summary>
        /// CR LF, the line break between every header line and after every part in the multipart
        /// body.
        /// </summary>
        private static byte[] NewLine = new byte[] { 13, 10 };

        /// <summary>
        /// 创建HTTP POST请求的BODY Message
        /// </summary>
        /// <param name="os"></param>
        /// <param name="boundary"></param>
        /// <param name="parameter"></param>        
        public static void WriteMultipartRequestBody(Stream os, String boundary, IDictionary<string, object> parameter)
        {
            // Null or empty parameters write nothing at all, not even the closing boundary.
            if (parameter == null || parameter.Count == 0)
            {
                return;
            }

            byte[] byteBoundary = Encoding.UTF8.GetBytes(boundary);
            foreach (String key in parameter.Keys)
            {
                object val = parameter[key];
                // A null value drops the field entirely.
                if (val == null) { continue; }
                // A key starting with "[file]:" marks a file: its value must be a path string, the
                // key after the 7-character prefix is the field name, and the content is streamed
                // from disk; "[file]:avatar" becomes field "avatar".
                bool isFile = key.StartsWith("[file]:");
                String fieldName = key;
                // Other non-string values are sent as JSON text under a prefixed name: key "ids"
                // with new int[]{1,2} becomes field "__Json_.ids" with value [1,2].
                if (!isFile && !(val is string))
                {
                    fieldName = "__Json_." + fieldName;
                    val = Newtonsoft.Json.JsonConvert.SerializeObject(val);
                }
                else if (isFile)
                {
                    fieldName = fieldName.Substring(7);
                }

                // 45 is '-' and 34 is '"'. A string field n with value v is written as --boundary,
                // CRLF, Content-Disposition: form-data; name="n", CRLF, CRLF, v, CRLF.
                os.WriteByte(45);
                os.WriteByte(45);
                WriteBytes(os, byteBoundary);
                WriteBytes(os, NewLine);
                WriteBytes(os, MultipartBodyDisposition1);
                //过滤字段名中的(")字符
                fieldName = insertEscapeChar(fieldName, "\"");
                // Each '"' in the field name gets a backslash before it so it cannot end the
                // quoted name early.
                WriteString(os, fieldName);
                os.WriteByte(34);
                if (isFile)
                {
                    // A file part adds ; filename="..." with the name FileUtils.GetFileName
                    // returns for the path, then the Content-Type line, before the blank line.
                    string fn = FileUtils.GetFileName((String)val);
                    WriteBytes(os, MultipartBodyDisposition2);
                    WriteString(os, fn);
                    os.WriteByte(34);
                    WriteBytes(os, NewLine);
                    WriteBytes(os, MultipartBodyDisposition3);
                }

                WriteBytes(os, NewLine);
                WriteBytes(os, NewLine);
                if (isFile)
                {
                    // The file is opened read-only and copied in 81920-byte chunks straight into
                    // the output; a missing file throws out of this method with the body only
                    // partly written.
                    using (FileStream fis = new FileStream((String)val, FileMode.Open, FileAccess.Read))
                    {
                        InternalCopyTo(fis, os, 81920);
                    }
                }
                else
                {
                    WriteString(os, val.ToString());
                }
                // A CRLF closes every part's content before the next delimiter.
                WriteBytes(os, NewLine);
            }

            //写结束字段
            os.WriteByte(45);
            // With the dash just before, this writes the closing delimiter "--boundary--" plus
            // CRLF, once after all parts.
            os.WriteByte(45);
            WriteBytes(os, byteBoundary);
            os.WriteByte(45);
            os.WriteByte(45);
            WriteBytes(os, NewLine);
        }

        /// <summary>
        /// Copies until Read returns 0, writing only the n bytes each Read delivered.
        /// </summary>
        private static void InternalCopyTo(Stream from, Stream to, int bufferSize)
        {
            byte[] buff = new byte[bufferSize];
            int n;
            while ((n = from.Read(buff, 0, buff.Length)) != 0)
            {
                to.Write(buff, 0, n);
            }
        }

        /// <summary>
        /// 创建HTTP POST请求的BODY Message
        /// </summary>
        /// <param name="boundary"></param>
        /// <param name="parameter"></param>        
        /// <returns></returns>
        public static byte[] BuildMultipartRequestBody(String boundary, IDictionary<string, object> parameter)
        {
            // Runs the multipart writer into memory and returns the whole body, so file parameters
            // are read fully into the array.
            using (MemoryStream os = new MemoryStream())
            {
                WriteMultipartRequestBody(os, boundary, parameter);
                return os.ToArray();
            }
        }

        /// <summary>
        /// 创建HTTP POST请求的表单数据
        /// </summary>
        /// <param name="os"></param>
        /// <param name="parameter"></param>        
        public static void WriteFormDataRequestBody(Stream os, IDictionary<string, object> parameter)
        {
            if (parameter == null || parameter.Count == 0)
            {
                return;
            }

            // cnt counts pairs actually written, so '&' goes only between them: {a:"1", b:null,
            // c:2} writes a=1&__Json_.c=2.
            int cnt = 0;
            foreach (String key in parameter.Keys)
            {
                object val = parameter[key];
                if (val == null) { continue; }

                String fieldName = key;
                if (!(val is String))
                {
                    fieldName = "__Json_." + fieldName;
                    val = Newtonsoft.Json.JsonConvert.SerializeObject(val);
                }

                if (cnt > 0)
                {
                    os.WriteByte((byte)'&');
                }
                // Only the value passes through UrlEncode; the field name is written as given.
                WriteString(os, fieldName);
                os.WriteByte((byte)'=');
                WriteString(os, UrlEncode(val.ToString()));
                cnt++;
            }
        }

        /// <summary>
        /// 判断参数包中是否具有文件参数 
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public static bool HasFileParameter(IDictionary<string, object> parameter)
        {
            // Null parameters hold no files; otherwise the first key starting with "[file]:"
            // answers true.
            if (parameter == null) { return false; }
            foreach (String key in parameter.Keys)
            {
                if (key.StartsWith("[file]:")) { return true; }
            }
            return false;
        }


        /// <summary>
        /// 创建HTTP POST请求的表单数据
        /// </summary>
        /// <param name="parameter"></param>        
        /// <returns></returns>
        public static byte[] BuildFormDataRequestBody(IDictionary<string, object> parameter)
        {
            using (MemoryStream os = new MemoryStream())
            {
                // An empty or null dictionary yields an empty array.
                WriteFormDataRequestBody(os, parameter);
                return os.ToArray();
            }
        }

        /// <summary>
        /// 将字节内容写入到流中
        /// </summary>
        /// <param name="os"></param>
        /// <param name="data"></param>        
        private static void WriteBytes(Stream os, byte[] data)
        {
            if (data == null) { return; }
            os.Write(data, 0, data.Length);
        }

        /// <summary>
        /// 将字节内容写入到流中
        /// </summary>
        /// <param name="os"></param>
        /// <param name="s"></param>        
        private static void WriteString(Stream os, String s)
        {
            // A null string writes nothing; others are written as UTF-8 bytes without a byte order
            // mark.
            if (s == null) { return; }
            byte[] bs = Encoding.UTF8.GetBytes(s);
            os.Write(bs, 0, bs.Length);
        }

        /// <summary>
        /// Puts a backslash before each character found in forChars: a"b with "\"" becomes a\"b.
        /// Null text or forChars returns text unchanged.
        /// </summary>
        private static string insertEscapeChar(String text, String forChars)
        {
            if (text == null || forChars == null) return text;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (forChars.IndexOf(ch) >= 0)
                {
                    sb.Append('\\');
                }
                sb.Append(ch);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 对字符串进行 %XX 编码
        /// </summary>
        /// <param name="text"></param>        
        /// <returns></returns>
        public static String UrlEncode(String text)
        {
            // text must not be null, since its Length is read directly; letters and digits are
            // kept as they are.
            StringBuilder sb = new StringBuilder();
            char[] mch = new char[1];
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if ((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || (ch >= '0' && ch <= '9'))
                {
                    sb.Append(ch);
                    continue;
                }

                // Other ASCII characters are encoded as one %XX of their code point, while
                // characters above 127 go through UTF-8 below. For example 'é' gives %C3%A9.
                if (ch <= 127)
                {
                    // '*', '-', '.' and '_' stay literal; every other ASCII character becomes %
                    // plus two uppercase hex digits of its code, so space gives %20 and ',' gives
                    // %2C.
                    switch (ch)
                    {
                        case '*':
                        case '-':
                        case '.':
                        case '_':
                            sb.Append(ch);
                            break;
                        default:
                            sb.Append('%');
                            sb.Append(HexChars[(ch >> 4) & 0x0F]);
                            sb.Append(HexChars[(ch) & 0x0F]);
                            break;
                    }
                    continue;
                }

                // mch is a one-char buffer reused for each non-ASCII character, whose UTF-8 bytes
                // each become %XX.
                mch[0] = ch;
                byte[] mbs = Encoding.UTF8.GetBytes(mch);
                for (int j = 0; j < mbs.Length; j++)
                {
                    sb.Append('%');
                    sb.Append(HexChars[(mbs[j] >> 4) & 0x0F]);
                    sb.Append(HexChars[(mbs[j]) & 0x0F]);
                }
            }
            return sb.ToString();
        }

        //HEX字符
        private static readonly char[] HexChars = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
    }
}
