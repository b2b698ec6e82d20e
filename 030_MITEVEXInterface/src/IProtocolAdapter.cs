/*
 * Declares a protocol adapter set up through Init from string pairs that sends data per
 * transaction id, plus types reporting a send's outcome.
 */
using System.Collections.Generic;

namespace MITEVEX.Interface
{
    public interface IProtocolAdapter
    {
        /// <summary>
        /// R leaves the return typed as object.
        /// </summary>
        object Send<R>(string transactionId, object data);

        object Send<R>(string transactionId, object data, Dictionary<string, string> reqHeader, ref Dictionary<string, string> rspHeader);

        System.Threading.Tasks.Task<object> SendAsync<R>(string transactionId, object data);

        void Init(Dictionary<string, string> pars);
    }
}

namespace MITEVEX.Interface.Model
{
    public enum SentResultCode
    {
        Failure = -1,

        InProgress = 0,

        Success = 1,

        /// <summary>
        /// These aliases share the values of Failure and Success, so both names compare equal.
        /// </summary>
        SentFail = Failure,

        SentSuccess = Success
    }


    public class SentResult
    {      
        public SentResultCode ResultCode { get; set; }

        public object ResultObject { get; set; }

        public int CompletedRate { get; set; }
    }

}
