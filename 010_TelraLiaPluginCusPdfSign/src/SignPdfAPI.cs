/*
 * Static entry points for checking, previewing and signing a PDF given either a file path or its
 * bytes, built on one shared IDocService instance. Each call packs a parameter Hashtable, then
 * runs ClearPDFView and the IDocService method in a delegate that Control.Invoke executes on the
 * cached main form's UI thread, under a lock on that form. PdfFileCheck alone also runs directly
 * when no form is cached. AddSign signs in two native rounds, fetching a hex digest, signing it
 * with WSSPSecureAPI, then having the library write the signed PDF to destDir. Errors are appended
 * to a ref errMsg string.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections;
using System.Runtime.InteropServices;
using TelraLia.Pub.Utils.cache;
using TelraLia.Pub.Utils.helper;
using TelraLia.Pub.Utils.util;
using TelraLia.Plugin.Cus.Security;
using System.Windows.Forms;

namespace TelraLia.Plugin.Cus.PdfSign
{
    [Serializable]
    public class SignPdfAPI

    {

        #region 接口参数日志处理
        private static LoggerHelper logger = new LoggerHelper("PdfAPILogs");
        #endregion

        #region 私有变量
        /// <summary>
        /// pdf操作接口
        /// </summary>
        private static IDocService ds = new IDocService();

        /// <summary>
        /// 主窗体线程调用委托
        /// </summary>
        private delegate object IDocServiceCallback();

        [DllImport("user32.dll")]
        private static extern int GetForegroundWindow();

        #endregion

        #region 公共方法

        /// <summary>
        /// PDF文件数字签名
        /// </summary>
        /// <param name="cert">证书字串</param>
        /// <param name="fileName">加签的文件名(包含绝对路径后的)</param>
        /// <param name="Edoc_code">电子证书文件类别编码 GB/T16834-2015</param>
        /// <param name="Edoc_Name"> 电子文件类别名称</param>
        /// <param name="Digest">hash串  提供给电子口岸签名服务器端进行签名的Hash</param>
        /// <param name="errMsg">错误信息</param>
        /// <param name="destDir">加签后的文件存储路径</param>
        /// <returns>成功返回true,否则返回false并输出error消息。</returns>
        public static bool AddSign(string fileName,string filePath, byte[] fileContent, string cert,string datetiem, string Edoc_code,string Edoc_Name, ref string Digest, ref string errMsg, ref string destDir)
        {

            // First getDigest obtains a hex digest for the PDF, then FPDFileDoSign signs it and
            // has the library write the signed copy. errMsg is only appended to, so callers should
            // pass it empty. Digest is set from the reply even when retcode then reports failure.
            bool retResult = true;
            // A blank Edoc_Name is replaced by the name mapped from Edoc_code before it goes into
            // the digest request.
            Edoc_Name = GetEDocName(Edoc_code, Edoc_Name);
            Hashtable htDigest = getDigest(cert, fileName,filePath,fileContent, datetiem, Edoc_code, Edoc_Name, ref errMsg);
            // An empty table means the digest call failed or threw. errMsg may already hold the
            // exception text, which is why the default message is used only when errMsg is empty.
            if (htDigest == null || htDigest.Count == 0)
            {
                if (string.IsNullOrEmpty(errMsg)) errMsg = "pdf加签:获取摘要信息失败!";
                return false;
            }
            string retcode = (string)htDigest["retcode"];
            Digest = (string)htDigest["digest"];
            // Success means a three-character code that starts with 0: "000" and "012" pass, while
            // "100" and "0" fail.
            if (!retcode.StartsWith("0") || retcode.Length != 3)
            {
                errMsg += fileName + " 获取摘要失败！" + (string)htDigest["retmessage"];
                return false;
            }
            bool retFpd = FPDFileDoSign(Digest, fileName, ref errMsg, ref destDir);
            if (!retFpd)
            {
                retResult = false;
            }
            return retResult;
        }

        /// <summary>
        /// pdf文件状态检查
        /// </summary>
        /// <param name="filePath">文件路径 与 文件内容二选一传入其中一个</param>
        /// <param name="fileContent">文件内容字节数组</param>
        /// <returns></returns>
        public static Hashtable PdfFileCheck(string filePath, byte[] fileContent,bool checkSign,ref string errMsg)
        {
            Hashtable htRest = new Hashtable();
            IDocServiceCallback invokemethod = null;
            Hashtable htParams = new Hashtable();
            // Stream mode is chosen when filePath is null or empty, and fileContent must then be
            // non-null: its Length is read here, outside the try, so a null throws to the caller.
            if (filePath == null || string.IsNullOrEmpty(filePath))
            {
                htParams.Add("type", "1");
                htParams.Add("pdfStream", fileContent);
                htParams.Add("pdfSize", fileContent.Length);
            }
            else
            {
                htParams.Add("type", "0");
                htParams.Add("pdfFilePath", filePath);
            }
            // The checkSign argument sets the checkValid element, while the checkSign element is
            // always Y. validPageSize is sent as 200000; IDocService.PdfCheck then applies its own
            // 500,000-byte limit.
            htParams.Add("checkSign", "Y");
            htParams.Add("checkValid", checkSign? "Y" : "N");
            htParams.Add("validPageSize", "200000");

            htRest = new Hashtable();

            try
            {
                // With no cached main form, the check runs on the calling thread. Otherwise the
                // form is locked, which serializes these native calls from this class, and
                // Control.Invoke runs the delegate synchronously on the form's UI thread and
                // returns its Hashtable.
                if (FormStaticCache.mainForm == null)
                {
                    // The preview is cleared before every operation, here and in each delegate
                    // below.
                    ds.ClearPDFView();
                    return ds.PdfCheck(htParams);//调用附件查看
                }
                else
                {
                    lock (FormStaticCache.mainForm)
                    {
                        Form mainForm = FormStaticCache.mainForm;
                        if (invokemethod == null)
                        {
                            invokemethod = new IDocServiceCallback(()=> {
                                ds.ClearPDFView();
                                return ds.PdfCheck(htParams);//调用附件查看
                                
                                     }); ;
                        }
                        htRest = (Hashtable)mainForm.Invoke(invokemethod);
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions, including those raised on the UI thread and rethrown by Invoke,
                // become text in errMsg, and an empty table is returned.
                errMsg += "PDF文件状态检查异常 :" + e.Message;
            }

            return htRest;
        }



        /// <summary>
        /// PDF附件查看
        /// </summary>
        /// <param name="filePath">文件路径 与 文件内容二选一传入其中一个</param>
        /// <param name="fileContent">文件内容字节数组</param>
        /// <param name="title">标题</param>
        /// <returns></returns>
        public static Hashtable PdfView(string filePath, byte[] fileContent, string title,ref string errMsg)
        {

            Hashtable htRest = new Hashtable();
            IDocServiceCallback invokemethod=null;

            //请求参数
            Hashtable htParams = new Hashtable();
            // With no path, the title defaults to the preview text. With a path, the title is the
            // part after the last backslash, or after the last slash if there is none. Example:
            // C:\docs\a.pdf gives a.pdf, while a path with no separator, or one only at index 0,
            // leaves the title null.
            if (filePath == null || string.IsNullOrEmpty(filePath))
            {
                if (title == null || string.IsNullOrEmpty(title))
                    title = "预览";
                htParams.Add("type", "1");
                htParams.Add("pdfStream", fileContent);
                htParams.Add("pdfSize", fileContent.Length);
            }
            else
            {
                if (title == null || string.IsNullOrEmpty(title))
                {
                    var i = filePath.LastIndexOf("\\");
                    if (i < 0)
                    {
                        i = filePath.LastIndexOf("/");
                    }
                    if(i>0)
                    title = filePath.Substring(i + 1);
                }
                htParams.Add("type", "0");
                htParams.Add("pdfFilePath", filePath);
            }
            htParams.Add("fileName", title);
            htParams.Add("appendMode", "Y");
            htParams.Add("showMode", "1");




            htRest = new Hashtable();
            try
            {
                    // Unlike PdfFileCheck, this has no direct path, so FormStaticCache.mainForm
                    // must be set: lock on null throws ArgumentNullException, which the catch
                    // turns into errMsg text.
                    lock (FormStaticCache.mainForm)
                    {
                       Form mainForm = FormStaticCache.mainForm;
                        if (invokemethod == null)
                        {
                            invokemethod = new IDocServiceCallback(() => {
                                ds.ClearPDFView();
                                return ds.PdfView(htParams);//调用附件查看

                                }); ;
                        }
                        htRest = (Hashtable)mainForm.Invoke(invokemethod);
                    }
            }
            catch (Exception e)
            {
                errMsg += "PDF文件预览异常 :" + e.Message;
            }

            return htRest;
        }

        /// <summary>
        /// 获取摘要信息
        /// </summary>
        /// <param name="Digest">原文摘要信息</param>
        /// <returns>摘要信息</returns>
        public static string GetDigest(string Digest)
        {
            // Turns the hex digest from the native reply into bytes and signs them through
            // SignDataNoHashNoPEM. It returns the signature as uppercase hex, or an empty string
            // when signing gives a nonzero code or no bytes.
            byte[] dignBuf = null;
            // Only uppercase hex pairs match and everything else is skipped: "AB 12 cd" yields the
            // two bytes 0xAB and 0x12, and in "ABC" the trailing C is dropped.
            Regex pattern = new Regex(@"[A-F0-9]{2}"); //先将原始值转换成串进行存储
            MatchCollection result = pattern.Matches(Digest);
            byte[] outBuf = new byte[result.Count];

            for (int i = 0; i < result.Count; i++)
            {
                outBuf[i] = byte.Parse(result[i].Value, System.Globalization.NumberStyles.HexNumber);
            }

            string dignStr = "";
            uint ret = SignDataNoHashNoPEM(outBuf, out dignBuf);
            if (ret != 0)
            {
                return dignStr;
            }

            if (dignBuf != null)
            {
                for (int i = 0; i < dignBuf.Length; i++)
                {
                    // X2 pads each byte to two digits, so 0x0A becomes "0A" and the string is
                    // twice the signature length.
                    dignStr += (dignBuf[i].ToString("X2"));
                }
            }

            return dignStr;
        }


        #endregion

        #region private 方法
        private static string GetEDocName(string EDocCode, string EDocName)
        {
            // A non-blank EDocName wins; otherwise the code is looked up. Codes 00000005 to
            // 00000007 share one name, and an unknown code returns the blank input unchanged, so
            // ("99999999", null) gives null.
            if (!string.IsNullOrEmpty(EDocName) && EDocName.Trim().Length > 0) return EDocName;
            switch (EDocCode)
            {
                case "00000001": EDocName = "发票"; break;
                case "00000002": EDocName = "装箱清单"; break;
                case "00000003": EDocName = "提（运）单"; break;
                case "00000004": EDocName = "合同"; break;
                case "00000005":
                case "00000006":
                case "00000007": EDocName = "其它"; break;
                case "00000008": EDocName = "委托报关协议"; break;
                case "00000009": EDocName = "原产地证据文件"; break;
                case "00000010": EDocName = "载货清单（舱单）"; break;
                case "10000001": EDocName = "代理报关委托协议"; break;
                case "10000002": EDocName = "减免税货物税款担保"; break;
                case "10000003": EDocName = "减免税货物税款担保延期"; break;
                case "20000011": EDocName = "兽医（卫生）证书"; break;
                case "20000012": EDocName = "动物检疫证书"; break;
                case "20000013": EDocName = "植物检疫证书"; break;
                case "20000014": EDocName = "装运前检验证书"; break;
                case "20000015": EDocName = "重量证书"; break;
                case "20000016": EDocName = "ＴＣＫ检验证书"; break;
                case "20000017": EDocName = "熏蒸证书"; break;
                case "20000018": EDocName = "放射性物质合格证明"; break;
                case "20000019": EDocName = "木材发货检验码"; break;
                case "20000020": EDocName = "水果预检验证书"; break;
                case "20000021": EDocName = "中转进境证明"; break;
                case "20000022": EDocName = "检测报告"; break;
                case "20000023": EDocName = "危险特性分类鉴别"; break;
                case "20000024": EDocName = "型式试验报告"; break;
                case "20000025": EDocName = "原料检疫证明"; break;
                case "20000026": EDocName = "微生物检测报告"; break;
                case "20000027": EDocName = "出口水产品检验"; break;
                case "50000001": EDocName = "企业提供的证明"; break;
                case "50000002": EDocName = "企业提供的声明"; break;
                case "50000003": EDocName = "企业提供的标签"; break;
                case "50000004": EDocName = "企业提供的其他"; break;
                case "50000005": EDocName = "农业转基因生物安全"; break;
                case "50000006": EDocName = "引进种子苗木审批单"; break;
                case "50000007": EDocName = "远洋自补水产品"; break;
                case "50000008": EDocName = "特种设备制造许可"; break;
                case "50000009": EDocName = "进口化妆品卫生许可"; break;
                case "50000010": EDocName = "特殊医学用途"; break;
                case "50000011": EDocName = "保健食品注册"; break;
                case "50000012": EDocName = "捕捞船舶登记"; break;
                case "50000013": EDocName = "化妆品生产许可"; break;
                case "50000014": EDocName = "特殊化妆品卫生许可"; break;
                case "60000001": EDocName = "民用爆炸品进口"; break;
                case "60000002": EDocName = "民用爆炸品出口"; break;
                case "60000003": EDocName = "军品出口许可证"; break;
                case "60000004": EDocName = "人类遗传材料"; break;
                case "60000005": EDocName = "古生物化石"; break;
                case "60000006": EDocName = "密码出口许可"; break;
                case "60000007": EDocName = "援外项目任务"; break;
                case "60000008": EDocName = "医疗用毒性药品"; break;
                case "60000009": EDocName = "放射性药品"; break;
                case "60000010": EDocName = "血液出口批件"; break;
                case "60000011": EDocName = "化学品环境管理登记"; break;
                default: break;
            }
            return EDocName;
        }


        /// <summary>
        /// pdf签名,获取摘要信息
        /// </summary>
        /// <param name="cert">证书</param>
        /// <param name="fileName">文件名</param>
        /// <param name="errMsg">提示信息</param>
        /// <returns>摘要信息</returns>
        private static Hashtable getDigest(string cert, string fileName,string filePath,
            byte[] fileContent, string datetime, string Edoc_code, string Edoc_Name,ref string errMsg)
        {
            // Fills the table for IDocService.getDigest in the same stream-or-path way as
            // PdfFileCheck, with resign fixed to N, and runs the call on the main form's UI
            // thread. A failure leaves an empty table and text in errMsg, which AddSign reports as
            // a digest failure.
            Hashtable htResult = new Hashtable();
            IDocServiceCallback invokemethod = null;
            //请求参数
            Hashtable htParams = new Hashtable();
            if (filePath == null || string.IsNullOrEmpty(filePath))
            {
                htParams.Add("type", "1");
                htParams.Add("pdfStream", fileContent);
                htParams.Add("pdfSize", fileContent.Length);
            }
            else
            {
                htParams.Add("type", "0");
                htParams.Add("pdfFilePath", filePath);
            }

            htParams.Add("cert", cert);
            htParams.Add("filename", fileName);
            htParams.Add("resign", "N");
            htParams.Add("signdatetime", datetime);
            htParams.Add("filetypecode", Edoc_code);
            htParams.Add("filetype", Edoc_Name);

            try
            {
                    // Requires FormStaticCache.mainForm; a null form makes the lock throw, and the
                    // catch below records it like any other failure.
                    lock (FormStaticCache.mainForm)
                    {
                        Form mainForm = FormStaticCache.mainForm;
                        if (invokemethod == null)
                        {
                            invokemethod = new IDocServiceCallback(() => {
                                ds.ClearPDFView();
                                return ds.getDigest(htParams);

                                    });;
                        }
                        htResult = (Hashtable)mainForm.Invoke(invokemethod);
                    }
            }
            catch (Exception e)
            {
                errMsg += "获取摘要信息 :" + e.Message;
            }

            return htResult;
        }

        /// <summary>
        /// PDF文件数字签名(pdf加签)
        /// </summary>
        /// <param name="Digest">摘要信息</param>
        /// <param name="fileName">加签后的文件名</param>
        /// <param name="errMsg">错误信息</param>
        /// <param name="destDir">加签后的文件路径</param>
        /// <returns></returns>
        private static bool FPDFileDoSign(string Digest, string fileName, ref string errMsg, ref string destDir)
        {
            // An empty result means signing returned a nonzero code or produced no bytes.
            string returnStr = GetDigest(Digest); //所得之信息  提供给电子口岸签名服务器端进行签名

            if (returnStr == "")
            {
                errMsg += "签名失败";
                return false;
            }

            Hashtable htParams = new Hashtable();
            htParams.Add("filename", fileName);
            // The target is FileUtils.FormatPath(destDir, fileName); destDir is passed by ref but
            // not changed here.
            htParams.Add("signedPdfPath", FileUtils.FormatPath(destDir, fileName));
            htParams.Add("sign", returnStr);

            Hashtable htDoSign;
            IDocServiceCallback invokemethod=null;
            // This method has no try, so an exception from the lock or from Invoke propagates to
            // AddSign's caller.
            lock (FormStaticCache.mainForm)
            {
                Form mainForm = FormStaticCache.mainForm;
                if (invokemethod == null)
                {
                    invokemethod = new IDocServiceCallback(() => {
                        ds.ClearPDFView();
                        return ds.doSign(htParams);

                                });;
                }
                htDoSign = (Hashtable)mainForm.Invoke(invokemethod);
            }
            // doSign returns null when its native call threw or replied with nothing; that, or a
            // reply without retcode, is reported as an unwritable target.
            if (htDoSign == null || !htDoSign.Contains("retcode"))
            {
                errMsg += "加签失败！目标路径不可写或文件不可写！";
                return false;
            }
            string doRetFlag = (string)htDoSign["retcode"];
            // The same success rule as in AddSign: a three-character code beginning with 0.
            if (doRetFlag.StartsWith("0") && doRetFlag.Length == 3)
            {
                return true;
            }
            else
            {
                string doRetInfo = (string)htDoSign["retmessage"];
                errMsg += "加签失败！  " + doRetInfo;
                return false;
            }
        }


        /// <summary>
        /// Hash值数字签名
        /// </summary>
        /// <param name="Data">待签名数据确切值的SHA1摘要 20字节</param>
        /// <param name="Sign">[out]电子签名</param>
        /// <returns>成功返回0，失败返回非0，错误信息如下：
        ///	sUnknown = 0,
        ///	sSuccess = 1,
        /// sConnectFailed = 2,			无法连接到服务器
        ///	sMsgError = 3,				接收数据出错
        ///	sCertDateInvalid = 4,		证书在有效期范围外
        ///	sCertRevoked = 5,			证书被撤销 
        ///	sCertKeyNotMatch = 6,		证书与私钥不匹配
        ///	sCertNotTrusted = 7,		证书链不可信
        ///	sCertChainVerifyFailed = 8,	证书链验证失败
        ///	sCertInvalid = 9,			无效的证书
        ///	sCertContentInvalid = 10,	有效的证书
        ///	sCertDecodeFailed = 11,		证书解码失败
        ///	sCertHashFailed = 12,		计算证书HASH值失败
        ///	sCertLengthInvalid = 13,	证书长度不合法
        /// sCertPubKeyLen = 14,		证书公钥长度不支持
        ///	sCertChecked	= 15,		证书已验证(通过)
        ///	sCertCheckFailed = 16,		证书验证失败
        ///	sCertNotChecked = 17,		证书未验证
        ///	sNoPrivateKey = 18,			没有找到私钥
        ///	sSignFailed = 19,			签名失败
        ///	sNoCert = 20,				没有找到相应的证书
        ///	sUnknownErr = 21,			不支持该操作
        ///	sEmptyPin	= 22,			PIN码为空
        ///	sPinErr		= 23,			PIN码无效
        ///	sProxyConnectFaile = 24,	连接代理失败
        ///	sProxyAuthFaile = 25,		代理授权失败
        ///	sServerAuthFaile = 26,		服务器授权失败
        ///	sNameErr	= 27,			非法的证书文件名
        ///	sCreateP10Error = 28,		创建P10文件失败
        ///	sCAGetP7Faile= 29,			CA返回P7失败
        ///	sUserCancel = 30,			用户取消
        ///	sNoStampCert = 31,			没有找到时间戳证书
        ///	sStampFail = 32,			盖时间戳失败
        ///	sCheckNoTrusted = 33,		没有找到可信的证书链
        /// sSessionNotFind = 34,		连接不存在
        ///	sServiceTimeOut = 36,		服务超时
        ///	sTypeErr = 45,				非法的类型
        ///	sUkeyNoDevice = 46,			没找到USB-KEY设备
        ///	sUkeyNoKey	= 47,			没找到USB-KEY中的私钥
        ///	sParameterErr = 48,			参数错误  
        ///	sVerifyTimeErr = 52,		签名时间与当前时间差距过大
        ///	---------------------------------------
        ///	sSignatureAndDataNotMatchErr = 59 得到的签名和数据包数据不一致
        ///	sWebRetError = 60 服务器没有返回实际数据
        /// 电子口岸服务器构建中不能保证全系统可用性，如遇长时间无法连通电子口岸服务器，请联系数字办认证中心
        /// </returns>
        private static uint SignDataNoHashNoPEM(byte[] Data, out byte[] Sign)
        {
            Sign = null;
            string pszCert = null;
            // Passes the digest bytes unchanged to WSSPSecureAPI.SpcSignDataNoHash and returns its
            // code; the certificate string it outputs is discarded, and only the signature is
            // handed back.
            uint retcode = WSSPSecureAPI.SpcSignDataNoHash(Data, out pszCert, out Sign);
            return retcode;
        }
        #endregion

      
    }
}
