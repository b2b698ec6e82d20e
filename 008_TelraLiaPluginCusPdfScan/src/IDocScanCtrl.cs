/*
 * Wraps the exports of a native scan library in the pdf subfolder and talks to it in XML strings.
 * DoScan and DoSign build a flat request document from Hashtable entries and pass its text to the
 * native call. Each reads the returned pointer as an ANSI string, and parseXML2Table flattens the
 * response element into a Hashtable keyed by element name. ScanInitialize, ScanCtrlFreeLib and
 * DoGetVersion pass native results straight through. IsScanInitialize reads the local machine
 * registry instead of calling the library.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Collections;
using TelraLia.Pub.Utils.helper;
using System.Reflection;
using Microsoft.Win32;


namespace TelraLia.Plugin.Cus.PdfScan
{
    public class IDocScanCtrl
    {
        //日志记录器
        private static TelraLia.Pub.Utils.helper.LoggerHelper logger = new TelraLia.Pub.Utils.helper.LoggerHelper("CusPdfScan");

        /// <summary>
        /// The library is found by a relative path. With no CharSet given, string arguments are
        /// marshalled as ANSI.
        /// </summary>
        [DllImport("pdf\\iDocScanInterface.dll", EntryPoint = "idocScanCtrlInstalled")]
        public static extern int idocScanCtrlInstalled();

        [DllImport("pdf\\iDocScanInterface.dll", EntryPoint = "idocScanCtrlFreeLib")]
        public static extern int idocScanCtrlFreeLib();

        [DllImport("pdf\\iDocScanInterface.dll", EntryPoint = "idocGetClientVersion")]
        static extern IntPtr idocGetClientVersion();

        [DllImport("pdf\\iDocScanInterface.dll", EntryPoint = "idocDoScan")]
        public static extern IntPtr idocDoScan(string pXml);


        [DllImport("pdf\\iDocScanInterface.dll", EntryPoint = "idocDoSign")]
        public static extern IntPtr idocDoSign(string pXml);

        /// <summary>
        /// Round-trips the document through a UTF-8 memory stream to get it as text. Each request
        /// calls it twice, once for the log and once for the native call.
        /// </summary>
        private string xmlToStr(XmlDocument xmlDoc)
        {
            MemoryStream stream = new MemoryStream();
            UTF8Encoding utf8 = new UTF8Encoding();
            xmlDoc.Save(new StreamWriter(stream, utf8));
            byte[] bytes = stream.ToArray();
            stream.Close();
            return utf8.GetString(bytes);
        }

        public int ScanInitialize()
        {
            int res = idocScanCtrlInstalled();
            return res;
        }

        public int ScanCtrlFreeLib()

        {
            try
            {
                int res = idocScanCtrlFreeLib();
                return res;
            }
            catch (Exception ex)
            {
                // Any managed exception around the native call, such as the DLL not loading, is
                // logged and mapped to -1.
                logger.WriteErrLog(MethodBase.GetCurrentMethod(), "释放资源异常.", ex);
                return -1;
            }
        }

        public string DoGetVersion()
        {
            string retXML = Marshal.PtrToStringAnsi(idocGetClientVersion());
            return retXML;
        }

        public string IsScanInitialize()
        {
            // Returns the ScanControl value under a fixed HKLM key as text. It returns an empty
            // string when either the key or the value is absent, and the key is opened read-only.
            string retusercode = "";
            RegistryKey R_local = Registry.LocalMachine;
            RegistryKey R_usercode = R_local.OpenSubKey("SOFTWARE\\Eport\\Edoc");
            if (R_usercode != null)
            {
                retusercode = R_usercode.GetValue("ScanControl", "").ToString();
                return retusercode;
            }
            else
            {
                return "";
            }
        }




        //扫描
        public Hashtable DoScan(Hashtable htParams)
        {
            // Each value is cast straight to string, so a missing key yields null and a non-string
            // value throws InvalidCastException.
            string cert = (string)htParams["cert"];
            string filename = (string)htParams["filename"];
            string filetypecode = (string)htParams["filetypecode"];
            string filetype = (string)htParams["filetype"];
            XmlDocument xmlDoc = new XmlDocument();
            // The request is one request root with one child per parameter, in the order cert,
            // filename, filetypecode, filetype.
            XmlElement reqElement = (XmlElement)xmlDoc.AppendChild(xmlDoc.CreateElement("request"));
            reqElement.AppendChild(xmlDoc.CreateElement("cert")).InnerText = cert;
            reqElement.AppendChild(xmlDoc.CreateElement("filename")).InnerText = filename;
            reqElement.AppendChild(xmlDoc.CreateElement("filetypecode")).InnerText = filetypecode;
            reqElement.AppendChild(xmlDoc.CreateElement("filetype")).InnerText = filetype;
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "启动扫描请求xml:\r\n" + xmlToStr(xmlDoc));
            // The reply is expected to be XML with a response root. An empty reply comes back as a
            // null table rather than an empty one.
            string retXML = Marshal.PtrToStringAnsi(idocDoScan(xmlToStr(xmlDoc)));
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "启动扫描返回xml" + retXML);
            Hashtable htResult = parseXML2Table(retXML);
            return htResult;
        }

        //加签
        public Hashtable DoSign(Hashtable htParams)
        {
            // Same request shape as DoScan. FileScan later reports signedPdfPath as the output
            // file when this call returns retcode 000.
            string filename = (string)htParams["filename"];
            string signedPdfPath = (string)htParams["signedPdfPath"];
            string sign = (string)htParams["sign"];
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement reqElement = (XmlElement)xmlDoc.AppendChild(xmlDoc.CreateElement("request"));
            reqElement.AppendChild(xmlDoc.CreateElement("filename")).InnerText = filename;
            reqElement.AppendChild(xmlDoc.CreateElement("signedPdfPath")).InnerText = signedPdfPath;
            reqElement.AppendChild(xmlDoc.CreateElement("sign")).InnerText = sign;
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "获取加签PDF请求xml:\r\n" + xmlToStr(xmlDoc));
            string retXML = Marshal.PtrToStringAnsi(idocDoSign(xmlToStr(xmlDoc)));
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "获取加签PDF返回xml:\r\n" + retXML);
            Hashtable htResult = parseXML2Table(retXML);
            return htResult;
        }
        private Hashtable parseXML2Table(string retXML)
        {
            return parseXML2Table(retXML, "response");
        }

        private Hashtable parseXML2Table(string retXML, string _xpath)
        {
            if (retXML == null || retXML == "")
            {
                return null;
            }
            // The one-argument overload always passes "response", so the fallback matters only for
            // a null or empty xpath from other callers.
            string xpath = "response";
            if (_xpath != null && _xpath != "")
            {
                xpath = _xpath;
            }
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver set, external DTDs and entities referenced in the reply are not
            // fetched.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(retXML);
            Hashtable htResult = new Hashtable();
            XmlNode xn = xmlDoc.SelectSingleNode(xpath);
            setChildElement2Table(xn, htResult);

            return htResult;
        }

        private Hashtable setChildElement2Table(XmlNode node, Hashtable ht)
        {
            XmlNodeList nodelist = node.ChildNodes;
            foreach (XmlNode xn in nodelist)
            {
                // Every text node at any depth is stored under its parent element's name, which
                // flattens nesting. For example,
                // <response><retcode>000</retcode><a><b>x</b></a></response> gives retcode=000 and
                // b=x. Hashtable.Add throws if two elements share a name.
                if (xn.NodeType == XmlNodeType.Text && xn.Value != null)
                {
                    ht.Add(xn.ParentNode.Name, xn.Value);
                }
                setChildElement2Table(xn, ht);
            }
            return ht;
        }

        /// <summary>
        /// Copies the attributes of each child of response/retdata into a separate table and stores
        /// them as file0, file1, … under pdflist. It then prints everything in htResult to the
        /// console.
        /// </summary>
        private void setElementAttr(Hashtable htResult, string xmlStr)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xmlStr);

            XmlNode xn1 = xmlDoc.SelectSingleNode("response/retdata");
            XmlNodeList xnl = xn1.ChildNodes;
            Hashtable hList = new Hashtable();
            int j = 0;
            foreach (XmlNode xn2 in xnl)
            {

                Hashtable hAttrList = new Hashtable();
                for (int i = 0; i < xn2.Attributes.Count; i++)
                {
                    XmlAttribute xa = xn2.Attributes[i];
                    hAttrList.Add(xa.Name, xa.Value);
                    Console.WriteLine(xa.Name + " / " + xa.Value);
                }
                hList.Add("file" + j++, hAttrList);
            }
            htResult.Add("pdflist", hList);
            foreach (DictionaryEntry de in htResult)
            {
                if ((string)de.Key == "pdflist")
                {
                    Hashtable htPicInfo = (Hashtable)de.Value;
                    foreach (DictionaryEntry de3 in htPicInfo)
                    {
                        Hashtable htPic = (Hashtable)de3.Value;
                        Console.WriteLine("Key -- {0}; Value --{1}; Xgrq --{2}.",
                            htPic["fileName"], htPic["size"], htPic["xgrq"]);
                    }
                }
                else
                {
                    Console.WriteLine("Key -- {0}; Value --{1}.", de.Key, de.Value);
                }
            }

        }




    }
}
