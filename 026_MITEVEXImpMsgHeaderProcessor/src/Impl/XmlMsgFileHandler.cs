using System;
using MITEVEX.Imp.MsgHeaderProcessor.Interface;
using System.Xml.Linq;
using System.IO;

namespace MITEVEX.Imp.MsgHeaderProcessor.Impl
{
    /// <summary>
    /// XML文件处理器
    /// </summary>
    [System.ComponentModel.Composition.Export("xml", typeof(IMsgFileHandler))]
    public class XmlMsgFileHandler : IMsgFileHandler
    {
        /// <summary>
        /// 获取报文体
        /// </summary>
        /// <param name="msgFilePath"></param>
        /// <param name="msgFileName"></param>
        /// <returns></returns>
        public XElement GetMsgDataFromFile(string msgFilePath, out string msgFileName)
        {
            if (string.IsNullOrEmpty(msgFilePath))
            {
                throw new ArgumentException("msgFilePath");
            }
            //报文体的名字，为文件名
            msgFileName = Path.GetFileName(msgFilePath);
            //直接加载
            return XElement.Load(msgFilePath);
        }

        /// <summary>
        /// The saved file keeps the source file name, so a file of that name in the target folder
        /// is overwritten.
        /// </summary>
        public bool SaveFile(XElement swMessageDoc, string saveDirectory, string srcMessageFilePath, bool deleteSource)
        {
            //获取保存文件路径
            string targetPath = Path.Combine(saveDirectory, Path.GetFileName(srcMessageFilePath));

            //保存
            swMessageDoc.Save(targetPath);

            //如果指示需要删除源文件，则删除之
            if ( deleteSource && File.Exists(srcMessageFilePath))
            {
                // Deleted only after a successful save, so a failed save keeps the source.
                File.Delete(srcMessageFilePath);
            }

            // Always true; failures surface only as exceptions.
            return true;
        }
    }
}
