/*
 * Wraps a native PDF library, loaded from pdf\iDocService.dll, behind Hashtable-in, Hashtable-out
 * methods for previewing, checking, digesting and signing a PDF. Each public operation reads its
 * inputs from a Hashtable and builds a request XML document, which xmlToStr serializes. It logs
 * the request, then calls the stream or file-path entry point depending on whether type is "1".
 * Marshal.PtrToStringAnsi copies the returned string, and parseXML2Table flattens the text of the
 * response element into a key-value table. PdfCheck also adds font attributes and applies its own
 * bytes-per-page limit. Instances hold no state of their own; only the static logger is shared.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Xml;
using System.IO;
using TelraLia.Pub.Utils.helper;
using TelraLia.Pub.Utils.cache;
namespace TelraLia.Plugin.Cus.PdfSign
{
    [Serializable]
    public class IDocService
    {
        #region 日志
        /// <summary>
        /// Static, so every instance writes request and response XML to the same IDocServiceLog
        /// logger.
        /// </summary>
        private static LoggerHelper logger = new LoggerHelper("IDocServiceLog");
        #endregion

        //声明动态库方法名
        #region API Method
        /// <summary>
        /// 附件查看，流模式请求
        /// </summary>
        /// <param name="xmlStr">xml请求数据</param>
        /// <param name="buf">pdf文件字节数组</param>
        /// <param name="size">pdf文件长度</param>
        /// <returns></returns>
        [DllImport("pdf\\iDocService.dll", EntryPoint = "idocPdfViewStream")]
        static extern IntPtr idocPdfViewStream(string xmlStr, byte[] buf, int size);
        /// <summary>
        /// 附件查看，文件路径模式请求
        /// </summary>
        /// <param name="xmlStr">xml请求数据</param>
        /// <param name="filePath">pdf文件路径全名</param>
        /// <returns></returns>
        [DllImport("pdf\\iDocService.dll", EntryPoint = "idocPdfViewFile")]
        static extern IntPtr idocPdfViewFile(string xmlStr, string filePath);

        /// <summary>
        /// 附件状态检查，流模式请求
        /// </summary>
        /// <param name="xmlStr">xml请求数据</param>
        /// <param name="buf">pdf文件字节数组</param>
        /// <param name="size">pdf文件长度</param>
        /// <returns></returns>
        [DllImport("pdf\\iDocService.dll", EntryPoint = "idocPdfCheckStream")]
        static extern IntPtr idocPdfCheckStream(string xmlStr, byte[] buf, int size);
        /// <summary>
        /// 附件状态检查，文件路径模式请求
        /// </summary>
        /// <param name="xmlStr">xml请求数据</param>
        /// <param name="filePath">pdf文件路径全名</param>
        /// <returns></returns>
        [DllImport("pdf\\iDocService.dll", EntryPoint = "idocPdfCheckFile")]
        static extern IntPtr idocPdfCheckFile(string xmlStr, string filePath);

        /// <summary>
        /// 获取数字摘要，流模式请求
        /// </summary>
        /// <param name="xmlStr">xml请求数据</param>
        /// <param name="buf">pdf文件字节数组</param>
        /// <param name="size">pdf文件长度</param>
        /// <returns></returns>
        [DllImport("pdf\\iDocService.dll", EntryPoint = "idocGetDigestStream")]
        static extern IntPtr idocGetDigestStream(string xmlStr, byte[] buf, int size);
        /// <summary>
        /// 获取数字摘要，文件路径模式请求
        /// </summary>
        /// <param name="xmlStr">xml请求数据</param>
        /// <param name="filePath">pdf文件路径全名</param>
        /// <returns></returns>
        [DllImport("pdf\\iDocService.dll", EntryPoint = "idocGetDigestFile")]
        static extern IntPtr idocGetDigestFile(string xmlStr, string filePath);

        /// <summary>
        /// 将签名信息写入临时文件
        /// </summary>
        /// <param name="xmlStr">xml请求数据</param>
        /// <returns></returns>
        [DllImport("pdf\\iDocService.dll", EntryPoint = "idocDoSign")]
        static extern IntPtr idocDoSign(string xmlStr);

        /// <summary>
        /// 清除预览窗口中的pdf文件，释放内存，关闭窗体
        /// </summary>
        /// <returns></returns>
        [DllImport("pdf\\iDocService.dll", EntryPoint = "idocClearPdfView")]
        static extern IntPtr idocClearPdfView();
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public IDocService()
        {

        }

        #region PDF附件查看
        /// <summary>
        /// PDF附件查看
        /// </summary>
        /// <param name="htParams">查看参数，请参考WebService接口文档</param>
        /// <returns></returns>
        public Hashtable PdfView(Hashtable htParams)
        {
            //请求参数
            string type = (string)htParams["type"];
            // Every value is cast with (string), so a value of another type in the table throws
            // InvalidCastException before any native call.
            string fileName = (string)htParams["fileName"];
            string appendMode = (string)htParams["appendMode"];
            string showMode = (string)htParams["showMode"];
            string pHandle = (string)htParams["pHandle"];

            #region 组织发送xml
            // The request holds fileName, appendMode, showMode and pHandle in this order under a
            // request root; the PDF itself is not in the XML but goes to the native call as a
            // separate argument.
            XmlDocument inputXML = new XmlDocument();
            XmlElement rootNode = (XmlElement)inputXML.AppendChild(inputXML.CreateElement("request"));
            rootNode.AppendChild(inputXML.CreateElement("fileName")).InnerText = fileName;
            rootNode.AppendChild(inputXML.CreateElement("appendMode")).InnerText = appendMode;
            rootNode.AppendChild(inputXML.CreateElement("showMode")).InnerText = showMode;
            rootNode.AppendChild(inputXML.CreateElement("pHandle")).InnerText = pHandle;

            string xmlStr = this.xmlToStr(inputXML);
            #endregion
            // xmlToStr runs a second time only for the log and yields the same text as xmlStr.
            logger.WriteInfoLog(System.Reflection.MethodBase.GetCurrentMethod(), "附件查看PdfView请求xml:\r\n" + this.xmlToStr(inputXML));
            //调用API
            string viewResult;
            // Any type other than "1", including null, selects file-path mode and reads
            // pdfFilePath; stream mode needs pdfStream as byte[] and pdfSize as a boxed int, or
            // the casts throw.
            if (type == "1")
            {
                //流模式
                byte[] buf = (byte[])htParams["pdfStream"];
                int size = (int)htParams["pdfSize"];
                // The array reaches the native side as a pointer to its data plus size, so pdfSize
                // must not exceed buf.Length. PtrToStringAnsi copies the null-terminated reply and
                // gives null for a zero pointer.
                viewResult = Marshal.PtrToStringAnsi(idocPdfViewStream(xmlStr, buf, size));
            }
            else
            {
                //文件模式
                //文件路径
                string filePath = (string)htParams["pdfFilePath"];
                viewResult = Marshal.PtrToStringAnsi(idocPdfViewFile(xmlStr, filePath));
            }

            logger.WriteInfoLog(System.Reflection.MethodBase.GetCurrentMethod(), "附件查看PdfView返回xml:\r\n" + viewResult);

            // A null or empty reply makes parseXML2Table return null, so PdfView can hand its
            // caller null instead of a table.
            Hashtable resultHT = parseXML2Table(viewResult);

            return resultHT;
        }
        #endregion

        #region 附件状态检查
        /// <summary>
        /// 附件状态检查
        /// </summary>
        /// <param name="htParams">查看参数，请参考WebService接口文档</param>
        /// <returns></returns>
        public Hashtable PdfCheck(Hashtable htParams)
        {
            //请求参数
            string type = (string)htParams["type"];
            // checkSign, checkValid and validPageSize are forwarded to the native check; the
            // bytes-per-page rule applied after the call uses AvgSize and does not read
            // validPageSize.
            string checkSign = (string)htParams["checkSign"];
            string checkValid = (string)htParams["checkValid"];
            string validPageSize = (string)htParams["validPageSize"];

            // fileSize comes from pdfSize in stream mode or from the file on disk in path mode;
            // AvgSize is the local limit of 500,000 bytes per page.
            double fileSize = 0;
            double AvgSize = 500000.0;

            #region 组织发送xml
            XmlDocument inputXML = new XmlDocument();
            XmlElement rootNode = (XmlElement)inputXML.AppendChild(inputXML.CreateElement("request"));
            rootNode.AppendChild(inputXML.CreateElement("checkSign")).InnerText = checkSign;
            rootNode.AppendChild(inputXML.CreateElement("checkValid")).InnerText = checkValid;
            rootNode.AppendChild(inputXML.CreateElement("validPageSize")).InnerText = validPageSize;

            string xmlStr = this.xmlToStr(inputXML);
            #endregion
            logger.WriteInfoLog(System.Reflection.MethodBase.GetCurrentMethod(), "附件状态检查PdfCheck请求xml:\r\n" + this.xmlToStr(inputXML));
            //调用API
            string viewResult = "";
            if (type == "1")
            {
                //流模式
                byte[] buf = (byte[])htParams["pdfStream"];
                int size = (int)htParams["pdfSize"];
                fileSize = size;
                viewResult = Marshal.PtrToStringAnsi(idocPdfCheckStream(xmlStr, buf, size));
            }
            else
            {
                //文件模式
                //文件路径
                string filePath = (string)htParams["pdfFilePath"];
                viewResult = Marshal.PtrToStringAnsi(idocPdfCheckFile(xmlStr, filePath));
                // The length is read after the native call; if the file does not exist,
                // FileInfo.Length throws FileNotFoundException.
                var file = new FileInfo(filePath);
                fileSize = file.Length;
            }

            // Unless FormStaticCache.Debug is set, a reply longer than 2048 characters is logged
            // only as its length, which keeps large replies out of the log.
            if(viewResult.Length>2048&&!FormStaticCache.Debug)
                logger.WriteInfoLog(System.Reflection.MethodBase.GetCurrentMethod(), "附件状态检查PdfCheck返回xml:\r\n 内容过长,不予输出,以下省略["+viewResult.Length+"]个字符内容...");
            else
                logger.WriteInfoLog(System.Reflection.MethodBase.GetCurrentMethod(), "附件状态检查PdfCheck返回xml:\r\n" + viewResult);

            Hashtable resultHT = parseXML2Table(viewResult);
            // parseXML2Table keeps only text, not attributes, so on code "000" setElementAttrCheck
            // adds the attribute data under fontsinfo. The reply must be non-empty and carry
            // retcode for this lookup.
            if (resultHT["retcode"].ToString() == "000")
            {
                setElementAttrCheck(resultHT, viewResult);
            }
            //校验PDF文件字节大小
            int pagecount = 1;
            // pagecount stays 1 when the reply lacks it. A reported 0 is only logged and then used
            // as it stands: with fileSize above zero, the double division gives Infinity, which
            // exceeds AvgSize and flags the file.
            if (resultHT.ContainsKey("pagecount") && resultHT["pagecount"] != null)
            {
                pagecount = Convert.ToInt32(resultHT["pagecount"]);
                if (pagecount == 0)
                    logger.WriteInfoLog(System.Reflection.MethodBase.GetCurrentMethod(), "附件状态检查PdfCheck返回的pageNum为0.");

            }

            // When the native reply has validStatus and a non-null validMsg, its own average-bytes
            // failure is discarded (status "1", message cleared) and the local check decides
            // instead. Example: 1,200,000 bytes over 2 pages gives 600,000 > 500,000, so
            // validStatus becomes "0"; over 3 pages, 400,000 leaves the status as it is.
            if(resultHT.ContainsKey("validStatus")&&resultHT.ContainsKey("validMsg")&& resultHT["validMsg"]!=null)
            {
                if ("0".Equals((string)resultHT["validStatus"]) && resultHT["validMsg"].ToString().Contains("页平均字节数超限"))
                {
                    resultHT["validStatus"] = "1";
                    resultHT["validMsg"] = string.Empty;
                }
                //配置过字节数
                if (fileSize / pagecount > AvgSize)
                {
                    resultHT["validStatus"] = "0";
                    resultHT["validMsg"] = "PDF页平均字节数超限";
                }
            }
            //没配置
            else if(fileSize / pagecount > AvgSize)
            {
                if(resultHT.ContainsKey("validStatus"))
                    resultHT["validStatus"] = "0";
                else
                    resultHT.Add("validStatus", "0");
                if(resultHT.ContainsKey("validMsg"))
                    resultHT["validMsg"] = "PDF页平均字节数超限";
                else
                    resultHT.Add("validMsg", "PDF页平均字节数超限");
            }

            return resultHT;
        }
        #endregion

        #region 获取摘要信息
        /// <summary>
        /// 获取摘要信息
        /// </summary>
        /// <param name="htParams">请求参数</param>
        /// <returns></returns>
        public Hashtable getDigest(Hashtable htParams)
        {
            //接口请求参数
            string type = (string)htParams["type"];			//    查看类型   1：流模式  ， 0：文件路径模式
            string cert = (string)htParams["cert"];			//		电子签名证书
            string filename = (string)htParams["filename"];		//		待签名文件名
            string resign = (string)htParams["resign"];			//		预留字段（固定值为N）
            string signdatetime = (string)htParams["signdatetime"];		//	签名时间
            //交往电子口岸必填数据
            string filetypecode = (string)htParams["filetypecode"];		//	文件类别编码
            string filetype = (string)htParams["filetype"];			//    文件类别名称

            #region 组织发送xml
            // Elements go in the fixed order cert, filename, resign, signdatetime, filetypecode,
            // filetype; as in PdfView, the PDF content travels outside the XML.
            XmlDocument inputXML = new XmlDocument();
            XmlElement rootNode = (XmlElement)inputXML.AppendChild(inputXML.CreateElement("request"));
            rootNode.AppendChild(inputXML.CreateElement("cert")).InnerText = cert;
            rootNode.AppendChild(inputXML.CreateElement("filename")).InnerText = filename;
            rootNode.AppendChild(inputXML.CreateElement("resign")).InnerText = resign;
            rootNode.AppendChild(inputXML.CreateElement("signdatetime")).InnerText = signdatetime;
            rootNode.AppendChild(inputXML.CreateElement("filetypecode")).InnerText = filetypecode;
            rootNode.AppendChild(inputXML.CreateElement("filetype")).InnerText = filetype;

            string xmlStr = xmlToStr(inputXML);
            #endregion
            logger.WriteInfoLog(System.Reflection.MethodBase.GetCurrentMethod(), "获取摘要getDigest请求xml:\r\n" + this.xmlToStr(inputXML));
            //调用API
            string viewResult;
            if (type == "1")
            {
                //流模式
                byte[] buf = (byte[])htParams["pdfStream"];				//	pdf文件流
                int size = (int)htParams["pdfSize"];					//	pdf文件字节长度
                viewResult = Marshal.PtrToStringAnsi(
                    idocGetDigestStream(xmlStr, buf, size));		//  进行电子签名
            }
            else
            {
                //文件模式
                string filePath = (string)htParams["pdfFilePath"];				//	pdf文件路径全名
                IntPtr ptr = idocGetDigestFile(xmlStr, filePath);
                viewResult = Marshal.PtrToStringAnsi(ptr);		//  进行电子签名
            }
            // SignPdfAPI.AddSign reads retcode, retmessage and digest from the table built from
            // this reply.
            logger.WriteInfoLog(System.Reflection.MethodBase.GetCurrentMethod(), "获取摘要getDigest返回xml:\r\n" + viewResult);
            Hashtable resultHT = parseXML2Table(viewResult);
            return resultHT;

        }
        #endregion

        #region 加签
        /// <summary>
        /// 加签
        /// </summary>
        /// <param name="htParams">请求参数</param>
        /// <returns></returns>
        public Hashtable doSign(Hashtable htParams)
        {
            //xml接口请求参数，请参考WebService接口文档
            string filename = (string)htParams["filename"];	//	待加签文件名
            // signedPdfPath is where the native library is asked to write the signed file; sign is
            // the hex signature text built by SignPdfAPI.GetDigest.
            string signedPdfPath = (string)htParams["signedPdfPath"];		//	接收加签文件存放路径
            string sign = (string)htParams["sign"];				//  签名

            #region 组织发送xml
            XmlDocument inputXML = new XmlDocument();
            XmlElement rootNode = (XmlElement)inputXML.AppendChild(inputXML.CreateElement("request"));
            rootNode.AppendChild(inputXML.CreateElement("filename")).InnerText = filename;
            rootNode.AppendChild(inputXML.CreateElement("signedPdfPath")).InnerText = signedPdfPath;
            rootNode.AppendChild(inputXML.CreateElement("sign")).InnerText = sign;

            logger.WriteInfoLog(System.Reflection.MethodBase.GetCurrentMethod(), "加签doSign请求xml:\r\n" + xmlToStr(inputXML));
            string xmlStr = xmlToStr(inputXML);
            #endregion

            string doSignResult = string.Empty;
            //调用API
            try
            {
                // Among these operations, only doSign catches exceptions from the native call. The
                // exception is only logged and doSignResult stays empty, so parseXML2Table returns
                // null, which FPDFileDoSign treats as a failed signing.
                IntPtr ptr = idocDoSign(xmlStr);
                doSignResult = Marshal.PtrToStringAnsi(ptr);

            }
            catch (Exception es)
            {
                logger.WriteInfoLog(System.Reflection.MethodBase.GetCurrentMethod(), "加签doSign异常:\r\n" + es.Message);
            }
            logger.WriteInfoLog(System.Reflection.MethodBase.GetCurrentMethod(), "加签doSign返回xml:\r\n" + doSignResult);
            Hashtable resultHT = parseXML2Table(doSignResult);
            return resultHT;
        }
        #endregion


        #region 清除预览窗口中的pdf文件
        /// <summary>
        /// 清除预览窗口中的pdf文件
        /// </summary>
        /// <returns></returns>
        public Hashtable ClearPDFView()
        {
            //调用API
            string result = Marshal.PtrToStringAnsi(idocClearPdfView());
            // SignPdfAPI calls this before each operation; the reply is parsed like the others and
            // yields null when empty.
            Hashtable resultHT = parseXML2Table(result);
            return resultHT;
        }
        #endregion



        #region 工具
        /// <summary>
        /// xmldoc转String
        /// </summary>
        /// <param name="xmlDoc">xmlDoc</param>
        /// <returns></returns>
        private string xmlToStr(XmlDocument xmlDoc)
        {
            // Serializes through a MemoryStream with a UTF8Encoding from the parameterless
            // constructor, which writes no byte order mark, then decodes the bytes back to a
            // string. Default DllImport marshaling passes that string to the native side as ANSI.
            using (MemoryStream stream = new MemoryStream())
            {
                UTF8Encoding utf8 = new UTF8Encoding();
                xmlDoc.Save(new StreamWriter(stream, utf8));
                byte[] bits = stream.ToArray();
                return (utf8.GetString(bits));
            }

        }

        /// <summary>
        /// 解析返回的xml
        /// </summary>
        /// <param name="retXML"></param>
        /// <returns></returns>
        private Hashtable parseXML2Table(string retXML)
        {
            return parseXML2Table(retXML, "response");
        }
        /// <summary>
        ///  解析返回的xml
        /// </summary>
        /// <param name="retXML"></param>
        /// <param name="_xpath"></param>
        /// <returns></returns>
        private Hashtable parseXML2Table(string retXML, String _xpath)
        {
            // Null or empty input returns null rather than an empty table; malformed XML makes
            // LoadXml throw XmlException to the caller.
            if (retXML == null || retXML == "") return null;

            String xpath = "response";
            if (_xpath != null && _xpath != "")
            {
                xpath = _xpath;
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(retXML);
            Hashtable ht = new Hashtable();
            // The reply must have a root element matching xpath, normally response, so the walk
            // below has a node to start from.
            XmlNode response = xmlDoc.SelectSingleNode(xpath);
            setChildElement2Table(response, ht);
            return ht;
        }
        /// <summary>
        /// 设置此级的子元素到table里
        /// </summary>
        /// <param name="node"></param>
        /// <param name="ht"></param>
        /// <returns></returns>
        private Hashtable setChildElement2Table(XmlNode node, Hashtable ht)
        {
            // Walks the subtree depth-first and stores each text node under its parent element's
            // name, flattening nesting: a response holding retdata, which holds pagecount with
            // text 3, yields pagecount = "3". Attributes and CDATA are not recorded, and
            // Hashtable.Add throws ArgumentException if two elements with text share a name.
            XmlNodeList cnodes = node.ChildNodes;
            foreach (XmlNode _node in cnodes)
            {   //text类型节点的值放入HashTable中
                if (_node.NodeType == XmlNodeType.Text && _node.Value != null)
                {
                    ht.Add(_node.ParentNode.Name, _node.Value);
                }
                setChildElement2Table(_node, ht);     //递归设置子节点
            }
            return ht;
        }


        /// <summary>
        /// 将返回xml的列表转换到htResult Table中
        /// </summary>
        /// <param name="htResult"></param>
        /// <param name="xmlStr"></param>
        private void setElementAttr(Hashtable htResult, string xmlStr)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xmlStr);
            XmlNode dataNode=  xmldoc.SelectSingleNode("response/retdata");
            XmlNodeList pdflist = dataNode.ChildNodes;
            Hashtable htFileList = new Hashtable();
            int i = 0;
            foreach (XmlNode node in pdflist)
            {
                Hashtable htFile = new Hashtable();
                for (int l = 0; l < node.Attributes.Count; l++)
                {
                    XmlAttribute attr = node.Attributes[l];
                    htFile.Add(attr.Name, attr.Value);
                }
                htFileList.Add("file" + i++, htFile);
            }
            htResult.Add("pdflist", htFileList);

            foreach (DictionaryEntry de in htResult)
            {
                if ((string)de.Key == "pdflist")//为pdf列表结构处理
                {
                    Hashtable htList = (Hashtable)de.Value;
                    foreach (DictionaryEntry item in htList)
                    {
                        Hashtable htFile = (Hashtable)item.Value;
                        /**文件的各属性在里面**/
                    }
                }
            }
        }

        /// <summary>
        /// 将返回xml的列表转换到htResult Table中（附件状态检查）
        /// </summary>
        /// <param name="htResult"></param>
        /// <param name="xmlStr"></param>
        private void setElementAttrCheck(Hashtable htResult, string xmlStr)
        {
            // Builds one Hashtable per child of response/retdata/fontsinfo from that child's
            // attributes and stores the array, in document order, under fontsinfo. The fontsinfo
            // element must exist, and the table must not already hold a fontsinfo key, since Add
            // throws on duplicates.
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xmlStr);
            XmlNode dataNode = xmldoc.SelectSingleNode("response/retdata/fontsinfo");
            XmlNodeList ndList = dataNode.ChildNodes;
            Hashtable[] htFileList = new Hashtable[ndList.Count];
            int i = 0;
            foreach (XmlNode node in ndList)
            {
                htFileList[i] = new Hashtable();
                for (int l = 0; l < node.Attributes.Count; l++)
                {
                    XmlAttribute attr = node.Attributes[l];
                    htFileList[i].Add(attr.Name, attr.Value);
                }
                i++;
            }
            htResult.Add("fontsinfo", htFileList);
        }

        #endregion
    }
}
