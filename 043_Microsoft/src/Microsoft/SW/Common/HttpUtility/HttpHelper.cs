/*
 * Wraps HttpWebRequest for JSON calls. GetRequest builds a request, PostRequest writes a UTF-8
 * body to it, and both paths end in GetResponse, which reads the whole reply as text. The steps
 * must run in that order because the body and its length have to be set before the response is
 * requested. A request from GetRequest that goes straight to GetResponse is sent with no body.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Microsoft.SW.Common.HttpUtility
{
    public class HttpHelper
    {
        /// <summary>
        /// 获取请求
        /// </summary>
        /// <param name="datasetsUri">请求路径</param>
        /// <param name="method">请求方法</param>
        /// <param name="accessToken">请求的Token</param>
        /// <returns>返回Request对象</returns>
        public static HttpWebRequest GetRequest(string datasetsUri, string method, string accessToken)
        {
            // The access token parameter is sent as a bearer authorization header.
            HttpWebRequest request = WebRequest.Create(datasetsUri) as HttpWebRequest;
            if (!string.IsNullOrEmpty(accessToken))
            {
                request.Headers.Add("Authorization", String.Format("Bearer {0}", accessToken));
            }
            request.KeepAlive = true;
            request.Method = method;
            // ContentLength starts at 0 so a request with no body can be sent as is; PostRequest
            // overwrites it with the byte count.
            request.ContentLength = 0;
            request.ContentType = "application/json";
            return request;
        }

        /// <summary>
        /// post请求并获得返回值
        /// </summary>
        /// <param name="request">请求</param>
        /// <param name="data">传入数据</param>
        /// <returns>返回数据</returns>
        public static string PostRequest(HttpWebRequest request, string data)
        {
            byte[] byteRequest = Encoding.UTF8.GetBytes(data);
            // This is the UTF-8 byte count, not the character count: "é" is one char but two
            // bytes.
            request.ContentLength = byteRequest.Length;

            using (Stream tStream = request.GetRequestStream())
            {
                tStream.Write(byteRequest, 0, byteRequest.Length);
            }

            return GetResponse(request);
        }

        /// <summary>
        /// Get返回值
        /// </summary>
        /// <param name="request">请求</param>
        /// <returns>返回值</returns>
        public static string GetResponse(HttpWebRequest request)
        {
            // Any exception, including the WebException HttpWebRequest throws for an error status,
            // leaves string.Empty, the same value an empty body gives.
            string returnString = string.Empty;

            try
            {
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    using (var streader = new StreamReader(response.GetResponseStream()))
                    {
                        returnString = streader.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
            }
            return returnString;
        }
    }
}
