/*
 * Reads the function code and message type from the original message by XPath. Derived mappers
 * override only the two path builders. On each call, the prefix "sw" is bound to the message
 * root's default namespace, so prefixed paths reach namespaced elements. When no element matches,
 * the mapped value is null.
 */
using MITEVEX.Imp.MsgHeaderProcessor.Interface;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml;

namespace MITEVEX.Imp.MsgHeaderProcessor.Impl
{
    /// <summary>
    /// XPath头映射器，用于对原始xml报文，通过XPath表达式来提取头部信息的映射器
    /// </summary>
    public class XpathHeaderMapper : BaseHeaderMapper
    {
        /// <summary>
        /// The same prefix both builds the paths and is registered in GetXmlns, so the two uses
        /// must stay equal.
        /// </summary>
        private const string DEFAULT_NAMESPACE_NAME = "sw";

        /// <summary>
        /// This is virtual so each message kind can supply its own path. The argument is the prefix
        /// that GetXmlns registers.
        /// </summary>
        public virtual string GetFunctionCodeXPath(string ns)
        {
            return string.Format("//{0}/FunctionCode", ns);
        }

        public virtual string GetMsgTypeXPath(string ns)
        {
            return string.Format("//{0}/MsgType", ns);
        }

        /// <summary>
        /// Builds a fresh namespace manager, evaluates the path and takes the first matching
        /// element in document order. A missing element yields null rather than an exception.
        /// </summary>
        public override string MapToFunctionCode(IHeaderContext context)
        {
            //获取命名空间
            var xmlns = GetXmlns(context.OriginalMsgContent);

            //获取xpath表达式
            var funcXpath = GetFunctionCodeXPath( DEFAULT_NAMESPACE_NAME);

            //选择功能代码
            var functionCode = context.OriginalMsgContent.XPathSelectElement(funcXpath, xmlns);

            //返回string类型，功能代码对操作不处理，因此只处理字符串即可
            return functionCode?.Value;
        }

        /// <summary>
        /// This works the same way as MapToFunctionCode, using the message type path.
        /// </summary>
        public override string MapToMsgType(IHeaderContext context)
        {
            //获取命名空间
            var xmlns = GetXmlns(context.OriginalMsgContent);

            //获取xpath表达式
            var typeXpath = GetMsgTypeXPath(DEFAULT_NAMESPACE_NAME);

            //选择报文类型
            var msgType = context.OriginalMsgContent.XPathSelectElement(typeXpath, xmlns);

            //返回string类型，报文类型对操作不处理，因此只处理字符串即可
            return msgType?.Value;
        }

        /// <summary>
        /// Each call creates its own manager, so nothing is shared between messages or threads.
        /// </summary>
        private XmlNamespaceManager GetXmlns(XElement element)
        {
            //创建xml命名空间管理器
            XmlNamespaceManager xmlns = new XmlNamespaceManager(new NameTable());

            //取报文默认命名空间
            var ns = element.GetDefaultNamespace();

            //将默认命名空间放入到上下文管理器中
            xmlns.AddNamespace(DEFAULT_NAMESPACE_NAME, ns.NamespaceName);

            return xmlns;
        }        
    }
}
