/*
 * Settings for one routed module: where and how to call it, which type implements it and what
 * credential it needs. A new instance defaults to synchronous invocation and a WaitTimeOut of 120.
 */
using System;

namespace Microsoft.SW.Common.Routing
{
    public class RoutingConfig
    {
        private int _waitTimeOut = 120;
        public RoutingConfig()
        {
            InvokeType = InvokeType.SyncInvoke;
        }
        public string ModuleName { get; set; }
        public string Uri { get; set; }
        public string Method { get; set; }
        public string ModuleFullTypeName { get; set; }
        public string ReservedXml { get; set; }
        public Credential Credential { get; set; }
        public InvokeType InvokeType { get; set; }
        public int WaitTimeOut
        {
            get { return _waitTimeOut; }
            set { _waitTimeOut = value; }
        }
    }
}
