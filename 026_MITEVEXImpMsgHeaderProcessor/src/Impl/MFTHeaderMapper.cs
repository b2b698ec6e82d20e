/*
 * Supplies the XPath expressions that find the message type and function code under an MFT
 * message's Head element. XpathHeaderMapper evaluates them with the prefix bound to the root's
 * default namespace. The class is exported as an IHeaderMapper under the key "MFT", with a new
 * instance for each import.
 */
using MITEVEX.Imp.MsgHeaderProcessor.Interface;
using System.Xml.XPath;

namespace MITEVEX.Imp.MsgHeaderProcessor.Impl
{
    /// <summary>
    /// MFT报文类型头映射器: 
    /// 1. 对MFT相关的报文头信息进行映射；
    /// 1. MFT报文示例：<FWGZXX xmlns='http://www.chinaport.gov.cn/fwgzxx' > 
    ///                     <Head>
    ///                         <MessageType>810001</MessageType>
    ///                         <MessageId />
    ///                         <CopMessageId />
    ///                         <Sender />
    ///                         <Receiver>ECP</Receiver>
    ///                         <SendTime>2012-04-01 15:51:51</SendTime>
    ///                         <FunctionCode>MSQ030</FunctionCode>
    ///                         <Signature />
    ///                         <Comment />
    ///                     </Head>
    /// </summary>
    [System.ComponentModel.Composition.Export("MFT", typeof(IHeaderMapper))]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public class MFTHeaderMapper : XpathHeaderMapper
    {
        public override string GetFunctionCodeXPath(string ns)
        {
            // For ns "sw" this gives "//sw:Head/sw:FunctionCode". The leading // matches a Head
            // element at any depth, and the base keeps only the first match in document order.
            return string.Format("//{0}:Head/{0}:FunctionCode", ns);
        }

        public override string GetMsgTypeXPath(string ns)
        {
            // With the message shown in the summary, this selects 810001.
            return string.Format("//{0}:Head/{0}:MessageType", ns);
        }
    }
}
