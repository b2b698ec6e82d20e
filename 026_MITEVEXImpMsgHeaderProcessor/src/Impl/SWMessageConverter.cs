/*
 * Converts one source file into the standard message form. It picks a handler from the file's
 * extension and reads the message body and its file name. If the body's root name differs from the
 * template's root name, it builds a context, a header and a filled template, then has the handler
 * save the result and delete the source. Otherwise it moves the source into the target directory,
 * named after the message with the source's extension.
 */
using System;
using System.Xml.Linq;
using MITEVEX.Imp.MsgHeaderProcessor.Interface;
using System.IO;
namespace MITEVEX.Imp.MsgHeaderProcessor.Impl
{
    public class SWMessageConverter
    {
        public bool Convert(string srcFilePath, string targetPath, IHeaderMapper mapper)
        {
            //获取处理器
            var handler = MsgFileHandlerFactory.GetInstance(Path.GetExtension(srcFilePath).TrimStart('.'));

            //获取报文主体数据及报文主体的文件名
            string msgFileName;
            // For a zip, msgFileName is the name of the inner xml entry, not the archive's name.
            // It later becomes the CopMsgId.
            XElement element = handler.GetMsgDataFromFile(srcFilePath, out msgFileName);

            //判断是否时国标报文
            if(IsNotStandarXml(element))
            {
                //创建上下文
                var context = HeaderContext.CreateContext(element, msgFileName);

                //构造国标消息头
                var head = HeaderBuilder.Build(mapper, context);

                //创建消息模版
                var doc = MsgTemplateBuilder.Build(head, element);

                //保存文件
                return handler.SaveFile(doc, targetPath, srcFilePath, true);
            }
            else
            {
                //直接转移文件，并且修改名称为msgFileName
                // The extension stays the source's, so a standard zip stays a zip.
                File.Move(srcFilePath, CombineInTargetDirectory(targetPath, Path.GetFileNameWithoutExtension(msgFileName) + Path.GetExtension(srcFilePath)));
                // Both branches return true, so failures surface only as exceptions.
                return true;
            }
        }

        /// <summary>
        /// Combines the name with targetPath and throws if the full path falls outside that
        /// directory. This covers a name whose ".." segments climb out and a rooted name, which
        /// Path.Combine returns unchanged.
        /// </summary>
        private static string CombineInTargetDirectory(string targetPath, string fileName)
        {
            string combined = Path.Combine(targetPath, fileName);
            // The trailing separator stops a sibling such as "out2" from passing a prefix check
            // against "out". An empty targetPath is treated as the current directory, and the
            // check ignores case.
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(targetPath) ? "." : targetPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(combined);
            if (!full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("报文文件名不在目标目录内: " + fileName);
            }
            return combined;
        }

        /// <summary>
        /// XName equality compares both the local name and the namespace. A root with the
        /// template's local name but another namespace therefore still counts as non-standard.
        /// </summary>
        private bool IsNotStandarXml(XElement element)
        {
            //根据元素的名字来判断
            return element.Name != MsgTemplateBuilder.StandarRootName();
        }
    }
}
