using System.Xml.Linq;

namespace MITEVEX.Imp.MsgHeaderProcessor.Interface
{
    /// <summary>
    /// 头转换上下文：主要是原始报文及报文文件名
    /// </summary>
    public interface IHeaderContext
    {
        /// <summary>
        /// 原始报文数据，不含压缩包的信息，仅为原始报文
        /// </summary>
        XElement OriginalMsgContent { get; }
        /// <summary>
        /// 原始报文的文件名：来源于压缩包->报文xml或者报文xml文件的名，这就是CopMsgId
        /// </summary>
        string FileName { get; }
        /// <summary>
        /// 原始报文的格式：报文格式即报文的含义，SW的概念
        /// </summary>
        string MsgFormat { get; }
    }
}
