/*
 * Turns a JObject reply into a SentResult. The "_args" token becomes ResultObject, and its
 * "Result" value, read as a boolean, chooses success or failure. Input that is not a JObject
 * passes through unchanged.
 */
using Newtonsoft.Json.Linq;
using MITEVEX.Interface;
using MITEVEX.Interface.Model;
using System;
using System.ComponentModel.Composition;

namespace Microsoft.SW.CommunicationServices
{
    [Export("JObject2SentResult", typeof(IMessageAdapter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class JObject2SentResult : IMessageAdapter
    {
        #region IMessageAdapter

        public object Trans(string systemId, string transId, object msg, Type targetType)
        {
            var jObj = msg as JObject;
            if (jObj == null)
                return msg;

            // "_args" must be present. If its "Result" is missing, Convert.ToBoolean receives null
            // and returns false, which gives SentFail.
            return new SentResult()
            {
                ResultObject = jObj["_args"],
                ResultCode = Convert.ToBoolean(jObj["_args"]["Result"]) ? SentResultCode.SentSuccess : SentResultCode.SentFail
            };
        }

        #endregion IMessageAdapter
    }
}
