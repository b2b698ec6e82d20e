/*
 * Holds the parsed message body, the body's file name and the format derived from that name. The
 * properties have private setters, so only CreateContext fills them.
 */
using System;
using System.Xml.Linq;
using MITEVEX.Imp.MsgHeaderProcessor.Interface;
using System.IO;

namespace MITEVEX.Imp.MsgHeaderProcessor.Impl
{
    /// <summary>
    /// 消息转换上下文
    /// </summary>
    public class HeaderContext : IHeaderContext
    {
        /// <summary>
        /// 原始报文数据
        /// </summary>
        public XElement OriginalMsgContent { get; private set; }
        /// <summary>
        /// 原始报文的文件名
        /// </summary>
        public string FileName { get; private set; }
        /// <summary>
        /// 原始报文的格式
        /// </summary>
        public string MsgFormat { get; private set; }

        //创建上下文
        public static HeaderContext CreateContext(XElement originalMsgContent, string fileName)
        {
            HeaderContext context = new HeaderContext();
            context.OriginalMsgContent = originalMsgContent;
            context.FileName = fileName;
            // The format is the extension without its dot, so "ABC123.xml" gives "xml". A name
            // with no extension gives an empty format.
            context.MsgFormat = Path.GetExtension(fileName).TrimStart('.');

            return context;
        }
    }
}
