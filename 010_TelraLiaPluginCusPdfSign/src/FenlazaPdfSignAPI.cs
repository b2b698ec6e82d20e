/*
 * Signs a PDF in two passes around an external signing call, and checks existing signatures.
 * AddSign resolves a document name and a sequence id. getDigest then has the shared PdfUtilManager
 * prepare the file and returns its bytes as an uppercase hex string. FPDFileDoSign turns that hex
 * back into bytes, signs them through WSSPSecureAPI, clears the PDF view on the main form's
 * thread, passes the signature with the same id to addSign and writes the result into destDir.
 * PreSign therefore has to run before addSign for a given id, and CheckSign reads the file the
 * same way before returning the manager's verification result.
 */
namespace TelraLia.Plugin.Cus.PdfSign
{
    using TelraLia.Pub.Utils.cache;
    using TelraLia.Pub.Utils.helper;
    using TelraLia.Pub.Utils.manager;
    using TelraLia.Pub.Utils.manager.data;
    using TelraLia.Pub.Utils.util;
    using TelraLia.Plugin.Pub.Base.utils;
    using TelraLia.Plugin.Cus.Security;
    using Newtonsoft.Json;
    using PdfUtilCom;
    using System;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    public class FenlazaPdfSignAPI
    {
        private static LoggerHelper logger = new LoggerHelper("FenlazaPdfSignAPI");
        private static readonly PdfUtilManager manager = new PdfUtilManager();
        private static IDocService ds = new IDocService();

        /// <summary>
        /// Returns true only when both passes succeed, otherwise errMsg names the failing step.
        /// Digest keeps the hex from the first pass even when the second pass fails.
        /// </summary>
        public static bool AddSign(string fileName, string filePath, byte[] fileContent, string b64cert, string datetiem, string Edoc_code, string Edoc_Name, ref string Digest, ref string errMsg, ref string destDir)
        {
            Edoc_Name = PdfSignUtility.GetEDocName(Edoc_code, Edoc_Name);
            // The id is seconds since the Unix epoch times 10000 plus a per-second counter, so it
            // is never negative and the cast to ulong keeps its value.
            ulong id = (ulong)PdfSignUtility.nextSequence();                                                                                                      //流水号

            bool result = getDigest(b64cert, id, filePath, fileContent, Edoc_Name, datetiem, ref Digest, ref errMsg);

            if (!result)
            {
                // Appended, so the reason already set by getDigest comes first, followed by the
                // file name.
                errMsg += fileName + " 获取摘要失败!";
                return false;
            }

            // The id handed over here is the one given to PreSign, which ties the signature to the
            // file prepared in the first pass.
            result = FPDFileDoSign(id, Digest, fileName, ref errMsg, ref destDir);

            return result;
        }

        /// <summary>
        /// Supplied bytes take priority over the path. A false result from verifySign is returned
        /// with errMsg left unchanged; only read failures and exceptions set it.
        /// </summary>
        public static bool CheckSign(string filePath, byte[] fileContent, ref string errMsg)
        {
             //读取文件到fileContent
            if (fileContent == null || fileContent.Length == 0)
            {
                fileContent = manager.openFile(filePath);
            }
            if (fileContent == null || fileContent.Length == 0)
            {
                errMsg = "pdf验签:文件读取错误.";
                logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), errMsg);
                return false;
            }
            try
            { 
                    bool result = manager.verifySign(fileContent);
                    return result;
            }
            catch (Exception ex)
            {
                errMsg = "pdf验签:验签失败! " + ex.Message;

                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), errMsg, ex);
                return false;
            }
        }

        private static bool getDigest(string b64cert, ulong id, string filePath, byte[] fileContent, string Edoc_Name, string datetiem, ref string Digest, ref string errMsg)
        {
            //读取文件到fileContent
            if (fileContent == null || fileContent.Length == 0)
            {
                // Reassigning the parameter affects only this call; the caller's variable still
                // holds what it passed.
                fileContent = manager.openFile(filePath);
            }
            if (fileContent == null || fileContent.Length == 0)
            {
                errMsg = "pdf加签:文件读取错误.";
                logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), errMsg);
                return false;
            }
            try
            {
                byte[] Pre = manager.PreSign(fileContent, id, b64cert, Edoc_Name, datetiem);

                if (Pre == null)
                {
                    errMsg = "pdf加签:获取摘要信息失败!";
                    logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), errMsg);
                    return false;
                }

                string Sign = string.Empty;
                // Each byte becomes two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF". An
                // empty array gives an empty Digest and still returns true.
                for (int i = 0; i < Pre.Length; i++)
                {
                    Sign += Pre[i].ToString("X2");
                }

                Digest = Sign;
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "pdf加签:获取摘要信息失败! " + ex.Message;

                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), errMsg, ex);
                return false;
            }
        }

        /// <summary>
        /// Gives the lambda below a concrete delegate type, which Control.Invoke requires.
        /// </summary>
        delegate object IDocServiceCallback();

        private static bool FPDFileDoSign(ulong id, string Digest, string fileName, ref string errMsg, ref string destDir)
        {
            byte[] DigestData = GetDigest(Digest);
            if (DigestData == null || DigestData.Length == 0)
            {
                errMsg += "签名失败";
                return false;
            }

            byte[] signdata;
            string fullpath;

            try
            {

                // Invoke blocks until ClearPDFView has run on the form's UI thread. The lock
                // serializes this with any other code that locks the same form object.
                lock (FormStaticCache.mainForm)
                {
                    FormStaticCache.mainForm.Invoke(new IDocServiceCallback(() =>
                    {
                        ds.ClearPDFView();
                        return null;
                    }));
                }

                signdata = manager.addSign(id, DigestData);

                if (signdata == null || signdata.Length == 0)
                {
                    errMsg = "pdf加签:加签失败,返回了空!";
                    return false;
                }
             
                // FileUtils.FormatPath builds the target from destDir and fileName; destDir is
                // passed by ref but is not changed here.
                fullpath = FileUtils.FormatPath(destDir, fileName);
                var reault = manager.saveFile(signdata, fullpath);
                if (!reault)
                {
                    errMsg = "pdf加签:加签文件存盘失败!目标路径不可写或文件不可写!";
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                errMsg = "pdf加签:加签失败! " + ex.Message;

                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), errMsg, ex);
                return false;
            }
        }

        private static byte[] GetDigest(string Digest)
        {
            // Only pairs of uppercase hex digits are matched, scanning left to right, so "0AFF"
            // becomes {0x0A, 0xFF}. Lowercase digits and other characters are skipped rather than
            // rejected.
            MatchCollection mc = Regex.Matches(Digest, "[A-F0-9]{2}");
            byte[] pre = new byte[mc.Count];
            for (int i = 0; i < mc.Count; i++)
            {
                pre[i] = byte.Parse(mc[i].Value, System.Globalization.NumberStyles.HexNumber);
            }

            byte[] Data;
            // The bytes are signed as given, without hashing. Any non-zero code yields null, which
            // FPDFileDoSign reports as a signing failure.
            uint result = SignDataNoHashNoPEM(pre, out Data);
            if (result != 0)
            {
                return null;
            }
            return Data;
        }

        private static uint SignDataNoHashNoPEM(byte[] Data, out byte[] Sign)
        {
            string cert = null;
            Sign = null;

            // The certificate output is discarded; only the signature and the return code are
            // used.
            uint result = WSSPSecureAPI.SpcSignDataNoHash(Data, out cert, out Sign);
            if (result != 0)
            {
                logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "调用UKey的SpcSignDataNoHash报错.errCode=" + result);
            }
            return result;
        }
    }
}
