using System.Xml.Linq;

namespace MITEVEX.Imp.MsgHeaderProcessor.Interface
{
    /// <summary>
    /// 消息文件处理器：负责读取消息文件中的内容，以及保存生成的报文文件
    /// </summary>
    public interface IMsgFileHandler
    {
        /// <summary>
        /// 从文件中获取消息报文
        /// </summary>
        /// <param name="msgFilePath"></param>
        /// <param name="msgFileName">返回报文文件的名称</param>
        /// <returns></returns>
        XElement GetMsgDataFromFile(string msgFilePath, out string msgFileName);
        /// <summary>
        /// 保存报文文件
        /// </summary>
        /// <param name="swMessageDoc">国标报文</param>
        /// <param name="saveDirectory">报文保存目录</param>
        /// <param name="srcMessageFilePath">原始报文文件路径</param>
        /// <param name="deleteSource">如果指示，则删除原始报文</param>
        /// <returns></returns>
        bool SaveFile(XElement swMessageDoc, string saveDirectory, string srcMessageFilePath,bool deleteSource );
    }
}
