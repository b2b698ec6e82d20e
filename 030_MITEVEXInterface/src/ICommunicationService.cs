/*
 * Declares sending data to a target named by system id and transaction id, synchronously or as a
 * Task, with an untyped or caller-typed result.
 */
using MITEVEX.Interface.Model;
using System.Collections.Generic;


namespace MITEVEX.Interface
{
    public interface ICommunicationService
    {
        object Send(string systemId, string transactionId, object data);

        R Send<R>(string systemId, string transactionId, object data);

        /// <summary>
        /// The ref response header lets an implementation replace the caller's dictionary, not just
        /// fill it.
        /// </summary>
        R Send<R>(string systemId, string transactionId, object data, Dictionary<string, string> reqHeader, ref Dictionary<string, string> rspHeader);

        R Send<R, S>(string systemId, string transactionId, S data);

        System.Threading.Tasks.Task<object> SendAsync(string systemId, string transactionId, object data);

        System.Threading.Tasks.Task<R> SendAsync<R>(string systemId, string transactionId, object data);

        System.Threading.Tasks.Task<R> SendAsync<R, S>(string systemId, string transactionId, S data);
    }
}
