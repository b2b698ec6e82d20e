namespace MITEVEX.Imp.MsgHeaderProcessor.Interface
{
    /// <summary>
    /// SW报文头部映射器:
    /// 1. 报文头部即报文的消息头
    /// </summary>
    public interface IHeaderMapper
    {

        /// <summary>
        /// 通用映射操作编号：来源于压缩包->报文xml或者报文xml文件的名
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        string MapToCopMsgId(IHeaderContext context);
        /// <summary>
        /// 报文类型：来源于原始报文xml的头
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        string MapToMsgType(IHeaderContext context);
        /// <summary>
        /// 报文功能代码： 来源于原始报文xml中的头
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        string MapToFunctionCode(IHeaderContext context);
        /// <summary>
        /// 报文格式：来源于压缩包->报文xml或者报文xml文件的名的后缀名
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        string MapToFormat(IHeaderContext context);
        /// <summary>
        /// 是否压缩：原始报文不存在压缩情况，直接通过策略方式来确定
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        int MapToCompress(IHeaderContext context);
        /// <summary>
        /// 报文版本：原始报文不存在版本的情况，直接通过策略方式来确定
        /// 可能和CopMsgId一样可能是业务相关的字符串版本
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        string MapToVersion(IHeaderContext context);
    }
}
