/*
 * Chooses the file handler from an extension given without its dot, ignoring case. "xml" gives the
 * XML handler and "zip" gives the zip handler; any other value throws InvalidOperationException.
 */
using System;
using MITEVEX.Imp.MsgHeaderProcessor.Interface;

namespace MITEVEX.Imp.MsgHeaderProcessor.Impl
{
    /// <summary>
    /// 消息文件处理器的工厂类型
    /// </summary>
    public static class MsgFileHandlerFactory
    {
        /// <summary>
        /// 根据消息文件的扩展名获取处理器
        /// </summary>
        /// <param name="msgFileExtension"></param>
        /// <returns></returns>
        public static IMsgFileHandler GetInstance(string msgFileExtension)
        {
            // Lower-casing lets "ZIP" or "Xml" match. A value that still has its dot, such as
            // ".xml", falls to the default case.
            switch (msgFileExtension.ToLower())
            {
                case "xml":
                    return new XmlMsgFileHandler();
                case "zip":
                    return new ZipMsgFileHandler();
                default:
                    throw new InvalidOperationException("程序只能处理: xml和zip格式的文件");
            }
        }
    }
}
