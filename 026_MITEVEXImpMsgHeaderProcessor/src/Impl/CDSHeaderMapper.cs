/*
 * Supplies the XPath expressions that locate the message type and function code inside a CDS
 * message's MessageHead element. The XpathHeaderMapper base evaluates them, binding the prefix
 * passed in to the message root's default namespace. The class is exported as an IHeaderMapper
 * under the key "CDS", with a new instance for each import.
 */
using MITEVEX.Imp.MsgHeaderProcessor.Interface;
using System.Xml.XPath;

namespace MITEVEX.Imp.MsgHeaderProcessor.Impl
{ 
    /// <summary>
    /// CDS报文类型头映射器: 
    /// 1. 对CDS相关的报文头信息进行映射；
    /// 1. CDS报文示例：<underrule xmlns='http://www.chinaport.gov.cn/cds' >
    ///                     <MessageHead>
    ///                         <MessageType>CDS010003</MessageType>
    ///                         <MessageId />
    ///                         <CopMessageId />
    ///                         <Sender />
    ///                         <Receiver />
    ///                         <SendTime>2012-04-01 15:51:51</SendTime>
    ///                         <FunctionCode>MSQ030</FunctionCode>
    ///                         <Signature />
    ///                         <Comment />
    ///                     </MessageHead>
    ///     
    /// </summary>
    [System.ComponentModel.Composition.Export("CDS", typeof(IHeaderMapper))]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public class CDSHeaderMapper : XpathHeaderMapper
    {
        public override string GetFunctionCodeXPath(string ns)
        {
            // For ns "sw" this gives "//sw:MessageHead/sw:FunctionCode". Each step carries the
            // prefix because the message's elements sit in its default namespace, and an
            // unprefixed step would match only elements with no namespace.
            return string.Format("//{0}:MessageHead/{0}:FunctionCode", ns);
        }

        public override string GetMsgTypeXPath(string ns)
        {
            // This has the same shape as the function code path. With the message shown in the
            // summary, it selects CDS010003.
            return string.Format("//{0}:MessageHead/{0}:MessageType", ns);
        }
    }
}
