/*
 * Handles zip packages. Reading finds the first entry whose extension is exactly ".xml", parses it
 * and returns the entry's name as the message name. Saving reopens the source archive and replaces
 * the content of the entry found by the same rule with the new document's text. It writes the
 * archive under the source's file name into the save directory, then deletes the source if asked.
 */
using System;
using System.Text;
using MITEVEX.Imp.MsgHeaderProcessor.Interface;
using Ionic.Zip;
using System.Xml.Linq;
using System.IO;

namespace MITEVEX.Imp.MsgHeaderProcessor.Impl
{
    /// <summary>
    /// Zip文件处理器
    /// </summary>
    [System.ComponentModel.Composition.Export("zip", typeof(IMsgFileHandler))]
    public class ZipMsgFileHandler : IMsgFileHandler
    {
        /// <summary>
        /// The comparison is exact and case-sensitive, so an entry ending in ".XML" is not found.
        /// </summary>
        private const string XML_Extension = ".xml";

        /// <summary>
        /// Parsing finishes inside both using blocks, so the returned element doesn't depend on the
        /// archive staying open.
        /// </summary>
        public XElement GetMsgDataFromFile(string msgFilePath, out string msgFileName)
        {
            if (string.IsNullOrEmpty(msgFilePath))
            {
                throw new ArgumentException("msgFilePath");
            }

            //解压后的xml文件
            ZipEntry xmlzip = null;

            //打开压缩文件
            using ( ZipFile file = new ZipFile(msgFilePath, Encoding.Default))
            {
                // Entries are scanned in archive order, and the first .xml entry wins.
                foreach (var entry in file)
                {
                    //找到.xml文件，退出循环
                    if(XML_Extension == Path.GetExtension(entry.FileName))
                    {
                        xmlzip = entry;
                        break;
                    }
                }

                // With no .xml entry, an exception is thrown and the using block still disposes
                // the archive.
                if ( xmlzip == null )
                {
                    throw new InvalidOperationException("zip文档中不包含xml文件");
                }
                //获取xml的文件名，这就是报文主体的文件名
                msgFileName = xmlzip.FileName;
                //打开报文体数据流
                using (var stream = xmlzip.OpenReader())
                {
                    //返回数据
                    return XElement.Load(stream);
                }
            }
            
        }

        /// <summary>
        /// This opens the archive without the Encoding.Default argument that reading uses.
        /// XElement.ToString writes the element without an XML declaration. The source is deleted
        /// only after zip.Save has returned.
        /// </summary>
        public bool SaveFile(XElement swMessageDoc, string saveDirectory, string srcMessageFilePath, bool deleteSource)
        {         
            //在原压缩包中用新的报文替换其中的xml文件，然后将压缩包保存到目标目录
            using (ZipFile zip = new ZipFile(srcMessageFilePath))
            {
                ZipEntry xmlzip = null;
                // Uses the same first-.xml-entry rule as reading, so the entry replaced is the one
                // that was converted.
                foreach (var entry in zip)
                {
                    //找到.xml文件，退出循环
                    if (XML_Extension == Path.GetExtension(entry.FileName))
                    {
                        xmlzip = entry;
                        break;
                    }
                }
                //保存为string类型
                zip.UpdateEntry(xmlzip.FileName, swMessageDoc.ToString());
                //新的压缩包保存到目标目录
                string zipTargetPath = Path.Combine(saveDirectory, Path.GetFileName(srcMessageFilePath));
                //保存
                zip.Save(zipTargetPath);
            }
            //如果指示需要删除源文件，则删除之
            if (deleteSource)
            {
                // Deletion happens only after a successful save.
                File.Delete(srcMessageFilePath);
            }
            //保存成功
            return true;
        }
    }
}
