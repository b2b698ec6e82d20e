using MITEVEX.Imp.MsgHeaderProcessor.Interface;

namespace MITEVEX.Imp.MsgHeaderProcessor.Impl
{
    /// <summary>
    /// 头信息映射器基类，对原始报文构造头信息常用的映射方式
    /// </summary>
    public abstract class BaseHeaderMapper : IHeaderMapper
    {
        /// <summary>
        /// Written into the header's Compress element as the plain number 0 or 1.
        /// </summary>
        public const int NOT_COMPRESS = 0;
        public const int TO_COMPRESS = 1;
        public const string DEFAULT_VERSION = "1.0";

        #region IHeaderMapper Members
        /// <summary>
        /// 映射cop消息id：统一返回文件名
        /// </summary>
        public string MapToCopMsgId(IHeaderContext context)
        {
            // The id is the message file name with its extension, e.g. "a.xml", which is the xml
            // entry name when the source is a zip.
            return context.FileName;
        }
        /// <summary>
        /// 映射报文类型: 由子类自定义求取该值的方式
        /// 为此专门提出一个抽象方法
        /// </summary>
        public abstract string MapToMsgType(IHeaderContext context);
        /// <summary>
        /// 映射功能代码: 由子类自定义求取该值的方式
        /// 为此专门提出一个抽象方法
        /// </summary>
        public abstract string MapToFunctionCode(IHeaderContext context);
        /// <summary>
        /// 映射报文格式：
        /// 即原始报文文件的扩展名，因此这个映射方式比较通用，放在基类中
        /// </summary>
        public string MapToFormat(IHeaderContext context)
        {
            // The format is the extension without its dot, e.g. "xml" for "a.xml".
            return context.MsgFormat;
        }
        /// <summary>
        /// 映射是否压缩：
        /// : 默认不需要压缩
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public int MapToCompress(IHeaderContext context)
        {
            // Always 0, even when the source was a zip file.
            return NOT_COMPRESS;
        }
        /// <summary>
        /// 映射版本：统一返回默认版本
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public string MapToVersion(IHeaderContext context)
        {
            return DEFAULT_VERSION;
        }
        #endregion
    }
}
