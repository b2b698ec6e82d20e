using System;
using System.ComponentModel.Composition;
using System.Threading;
using MITEVEX.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.SW.CommunicationServices
{
    /// <summary>
    /// 卡服务的请求 {call_method:"security_X", 参数...} 转成本地组件的消息 {_id, _method:"security_X", args:{参数...}}.
    /// 系统编号(systemId)作为参数sysname带上(请求里已有sysname时不变).
    /// </summary>
    [Export("CallMethod2LocalMessage", typeof(IMessageAdapter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CallMethod2LocalMessage : IMessageAdapter
    {
        /// <summary>
        /// Static across instances, though each import gets a new one. Interlocked keeps ids unique
        /// across threads; the first is 1.
        /// </summary>
        private static int _nextId;

        public object Trans(string systemId, string transId, object msg, Type targetType)
        {
            var request = msg as JObject;
            // Anything but a JObject passes through unchanged.
            if (request == null)
                return msg;

            // Cloned so removing call_method does not alter the caller's request.
            var args = (JObject)request.DeepClone();
            // Without call_method, _method is null.
            var method = args["call_method"];
            args.Remove("call_method");
            if (!string.IsNullOrEmpty(systemId) && args["sysname"] == null)
                args["sysname"] = systemId;

            var message = new JObject();
            message["_id"] = Interlocked.Increment(ref _nextId);
            message["_method"] = method;
            message["args"] = args;
            // Returns compact text, not a JObject. E.g. {"call_method":"security_X","a":1} with
            // systemId "S1" gives {"_id":1,"_method":"security_X","args":{"a":1,"sysname":"S1"}}.
            return message.ToString(Formatting.None);
        }
    }

    /// <summary>
    /// JSON文本转成JObject; 其他值原样传下去.
    /// </summary>
    [Export("Json2JObject", typeof(IMessageAdapter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class Json2JObject : IMessageAdapter
    {
        public object Trans(string systemId, string transId, object msg, Type targetType)
        {
            var text = msg as string;
            if (string.IsNullOrWhiteSpace(text))
                return msg;

            // Text that is not a JSON object, including a top-level array, throws.
            return JObject.Parse(text);
        }
    }
}
