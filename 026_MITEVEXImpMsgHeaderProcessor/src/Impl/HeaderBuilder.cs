/*
 * Builds an SWImpHead by asking the given mapper for each of its six fields against one context.
 * The converter then hands the result to MsgTemplateBuilder, which writes it into the template's
 * head.
 */
using System;
using MITEVEX.Imp.MsgHeaderProcessor.Interface;

namespace MITEVEX.Imp.MsgHeaderProcessor.Impl
{
    /// <summary>
    /// SW报文头信息构建器
    /// </summary>
    internal static class HeaderBuilder
    {
        public static SWImpHead Build(IHeaderMapper headerMapper, HeaderContext context)
        {
            // Each field comes from one mapper call. A mapper exception propagates out of Build,
            // and a null from an XPath mapper that found no element stays null in the head.
            return new SWImpHead()
            {
                //报文操作编号，即业务编号，需要映射
                CopMsgId = headerMapper.MapToCopMsgId(context),
                //报文类型，需要映射
                MsgType = headerMapper.MapToMsgType(context),
                //是否压缩，默认为不压缩
                Compress = headerMapper.MapToCompress(context),
                //报文格式，默认为原报文的文件格式
                Format = headerMapper.MapToFormat(context),
                //功能代码，需要映射
                FunctionCode = headerMapper.MapToFunctionCode(context),
                //版本号，默认为1.0
                Version = headerMapper.MapToVersion(context)
            };
        }
    }
}
