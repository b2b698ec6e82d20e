using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Practices.ServiceLocation;
using Microsoft.SW.Common.Routing;
using MITEVEX.Interface;

namespace Microsoft.SW.Frame
{
    /// <summary>
    /// 交易路由表: Config\Transactions.xml (客户端目录下) 中每个系统的交易, 按交易编号查找.
    /// 交易的适配器按契约名从MEF(ServiceLocator)取得, 每次查找都是新的实例.
    /// </summary>
    public static class RouteTable
    {
        /// <summary>
        /// Guards the one-time load, so two threads making the first call never both read the file.
        /// </summary>
        private static readonly object syncObject = new object();

        private static XElement _config;

        public static string ConfigFile
        {
            // Resolved against the program folder, not the current directory, so the working
            // directory never changes which file is read.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "Transactions.xml"); }
        }

        /// <summary>
        /// 系统下编号为transactionId的交易; 没有配置时为null.
        /// </summary>
        public static Transaction GetTransaction(string system, string transactionId)
        {
            // System names and Ids match exactly and are case-sensitive. If several System
            // elements share a name, the first matching Id in document order wins. A missing
            // attribute reads as null, so a null argument matches elements lacking it.
            var element = Config.Elements("System")
                .Where(s => (string)s.Attribute("Name") == system)
                .Elements("Transaction")
                .FirstOrDefault(t => (string)t.Attribute("Id") == transactionId);
            return element == null ? null : new Transaction(system, element);
        }

        /// <summary>
        /// 配置文件只读一次; 文件不存在时没有交易.
        /// </summary>
        private static XElement Config
        {
            get
            {
                lock (syncObject)
                {
                    if (_config == null)
                    {
                        // A missing file is cached as an empty root, so a file added later is only
                        // seen after a restart. A malformed file makes Load throw and leaves
                        // _config null, so the next call tries again.
                        _config = File.Exists(ConfigFile) ? XElement.Load(ConfigFile) : new XElement("Transactions");
                    }
                    return _config;
                }
            }
        }
    }

    /// <summary>
    /// 一个交易: 地址(URI)和它的传输(发送适配器链, 协议适配器, 接收适配器链).
    /// </summary>
    public class Transaction
    {
        private readonly XElement _element;

        private Transport _transport;

        public Transaction(string system, XElement element)
        {
            _element = element;
            System = system;
            Id = (string)element.Attribute("Id");
            // A missing URI becomes an empty string, so URI is never null.
            URI = (string)element.Attribute("URI") ?? string.Empty;
        }

        public string System { get; private set; }

        public string Id { get; private set; }

        public string URI { get; private set; }

        /// <summary>
        /// 第一次读取时才创建适配器, 并用配置的参数初始化协议适配器.
        /// </summary>
        public Transport Transport
        {
            // Built once per Transaction. GetTransaction makes a new Transaction each call, so
            // every lookup gets fresh adapters.
            get { return _transport ?? (_transport = new Transport(_element)); }
        }
    }

    public class Transport
    {
        public Transport(XElement transaction)
        {
            // A missing Send or Receive element gives an empty chain. Adapters keep the document
            // order.
            SendMessageAdapter = Adapters(transaction.Element("Send"));
            ReceiveMessageAdapter = Adapters(transaction.Element("Receive"));

            // Protocol is required: without it, protocol is null and the next line throws.
            var protocol = transaction.Element("Protocol");
            ProtocolAdaptor = ServiceLocator.Current.GetInstance<IProtocolAdapter>((string)protocol.Attribute("Adapter"));
            // ToDictionary throws on two Par elements with the same Name, or on one without a
            // Name. Values may be null.
            ProtocolAdaptor.Init(protocol.Elements("Par").ToDictionary(p => (string)p.Attribute("Name"), ParValue));
        }

        public IEnumerable<IMessageAdapter> SendMessageAdapter { get; private set; }

        public IProtocolAdapter ProtocolAdaptor { get; private set; }

        public IEnumerable<IMessageAdapter> ReceiveMessageAdapter { get; private set; }

        private static List<IMessageAdapter> Adapters(XElement chain)
        {
            if (chain == null)
            {
                return new List<IMessageAdapter>();
            }
            return chain.Elements("Adapter")
                .Select(a => ServiceLocator.Current.GetInstance<IMessageAdapter>((string)a.Attribute("Name")))
                .ToList();
        }

        /// <summary>
        /// 参数值: Value属性; 带Module属性的取模块路由表(Config\Routing.xml)中该模块的地址.
        /// </summary>
        private static string ParValue(XElement par)
        {
            var module = (string)par.Attribute("Module");
            if (!string.IsNullOrEmpty(module))
            {
                var routing = Router.SearchByModuleName(module);
                // An unknown module gives a null parameter value, not an error.
                return routing == null ? null : routing.Uri;
            }
            // A Par with neither Module nor Value gives null.
            return (string)par.Attribute("Value");
        }
    }
}
