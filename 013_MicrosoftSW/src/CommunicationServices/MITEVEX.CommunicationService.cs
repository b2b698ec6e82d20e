/*
 * Routes a request by transaction id. It looks up the transaction's transport, passes the request
 * through the transport's send adapters in order, and hands the result to the protocol adaptor.
 * The reply then goes through the receive adapters and is returned only if it has the requested
 * type. Every Send and SendAsync overload ends in the header-taking Send<R>. The async forms wrap
 * the synchronous call in Task.Factory.StartNew. The class keeps no state between calls.
 */
using Microsoft.SW.Common.LoggerUtility;
using Microsoft.SW.Frame;
using Newtonsoft.Json.Linq;
using MITEVEX.Interface;
using MITEVEX.Interface.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Microsoft.SW.CommunicationServices
{
    [Export("CommunicationService", typeof(ICommunicationService))]
    [PartCreationPolicy(CreationPolicy.Any)]
    public class CommunicationService : ICommunicationService
    {
        /// <summary>
        /// R is object here, so any non-null reply is returned, and the adapters receive
        /// typeof(object) as their target.
        /// </summary>
        public object Send(string systemId, string transactionId, object data)
        {
            return Send<object>(systemId, transactionId, data);
        }

        /// <summary>
        /// The route is always looked up under the fixed system "MITEVEX"; the systemId argument
        /// only reaches the adapters.
        /// </summary>
        public R Send<R>(string systemId, string transactionId, object data, Dictionary<string, string> reqHeader, ref Dictionary<string, string> rspHeader)
        {
            // The route is found under the key "SW" whatever systemId is. A missing route is
            // logged and gives default(R) instead of an exception.
            var transaction = RouteTable.GetTransaction("SW", transactionId);
            if (transaction == null)
            {
                LogHelper.Log<CommunicationService>(string.Format("获取{0}的配置失败", transactionId), LogCategory.Exception);
                return default(R);
            }

            var transport = transaction.Transport;

            object requestMessage = data;
            // Each adapter gets the previous one's output, so the list order matters. For example,
            // Object2Json followed by String2Xml turns an object into JSON text and then into XML.
            // The target passed is the reply type R, even while sending.
            foreach (var adapter in transport.SendMessageAdapter)
            {
                requestMessage = adapter.Trans(systemId, transactionId, requestMessage, typeof(R));
            }

            // rspHeader is passed by ref so the protocol adaptor can return response headers to
            // the caller.
            object responseMessage = transport.ProtocolAdaptor.Send<R>(transactionId, requestMessage, reqHeader, ref rspHeader);

            foreach (var adapter in transport.ReceiveMessageAdapter)
            {
                responseMessage = adapter.Trans(systemId, transactionId, responseMessage, typeof(R));
            }

            // A null reply or one of another type gives default(R) silently. For example, if R is
            // int and the reply is still text, the result is 0.
            if (!(responseMessage is R))
                return default(R);

            return (R)responseMessage;
        }

        public R Send<R>(string systemId, string transactionId, object data)
        {
            // No request headers are sent, and any response headers are dropped.
            Dictionary<string, string> rspHeader = null;
            return Send<R>(systemId, transactionId, data, null, ref rspHeader);
        }

        public R Send<R, S>(string systemId, string transactionId, S data)
        {
            // The reply is only checked against object, so a non-null reply of another type throws
            // InvalidCastException here instead of giving default(R).
            return (R)Send(systemId, transactionId, (object)data);
        }

        public Task<object> SendAsync(string systemId, string transactionId, object data)
        {
            // An exception from Send surfaces through the returned task, not at this call.
            return Task.Factory.StartNew(() =>
            {
                return this.Send(systemId, transactionId, data);
            });
        }

        public Task<R> SendAsync<R>(string systemId, string transactionId, object data)
        {
            return Task.Factory.StartNew(() =>
            {
                return this.Send<R>(systemId, transactionId, data);
            });
        }

        public Task<R> SendAsync<R, S>(string systemId, string transactionId, S data)
        {
            return Task.Factory.StartNew(() =>
            {
                return this.Send<R, S>(systemId, transactionId, data);
            });
        }
    }
}
