/*
 * Runs every use of the native scan control on the main form's thread, under a lock on
 * FormStaticCache.mainForm. All calls go through one static IDocScanCtrl, each wrapped in
 * mainForm.Invoke. FileScan drives the full sequence: naming the document, scanning, and signing
 * the returned digest through WSSPSecureAPI. It then has the library write the signed PDF and
 * frees the library in a finally block.
 */
using System;
using System.Collections;
using System.IO;
using TelraLia.Pub.Utils;
using TelraLia.Pub.Utils.util;
using System.Text.RegularExpressions;
using TelraLia.Pub.Utils.helper;
using TelraLia.Pub.Utils.cache;
using TelraLia.Plugin.Cus.Security;


namespace TelraLia.Plugin.Cus.PdfScan
{
    public class ScanPdfAPI
    {
        //日志记录器
        private static TelraLia.Pub.Utils.helper.LoggerHelper logger = new TelraLia.Pub.Utils.helper.LoggerHelper("CusPdfScan");

        //整个类同用一个实例,创建一次即可
        //实例化pdf扫描控件
        private static IDocScanCtrl dsc = new IDocScanCtrl();

        public static int ScanInitialize()
        {
            lock (FormStaticCache.mainForm)
            {
                // Invoke waits for the delegate to finish on the form's thread and returns its
                // result as object, hence the cast.
                var res = (int)FormStaticCache.mainForm.Invoke(new IDocScanCtrlCallback(() =>
                {
                    return dsc.ScanInitialize();
                }));
                return res;
            }
        }

        public static string FileScan(string fileDir, string fileName, string Edoc_Code, string Edoc_Code_Name, string Cert, out string ErrMsg)
        {
            string filepath = string.Empty;

            // These codes replace any caller-supplied name with a fixed one. Other codes keep
            // Edoc_Code_Name as passed, which may be empty.
            if (Edoc_Code == "00000005" || Edoc_Code == "00000006" || Edoc_Code == "00000007")
            {
                Edoc_Code_Name = "其它";
            }
            if (Edoc_Code == "00000002")
            {
                Edoc_Code_Name = "装箱清单";
            }
            if (Edoc_Code == "00000003")
            {
                Edoc_Code_Name = "提（运）单";
            }
            if (Edoc_Code == "00000008")
            {
                Edoc_Code_Name = "委托报关协议";
            }

            // Held across scan, sign and release so another caller cannot free the library mid-scan.
            lock (FormStaticCache.mainForm)
            {
            try
            {
                Hashtable htResult;
                {
                    //主线程执行
                    Hashtable htParams = new Hashtable();
                    htParams.Add("cert", Cert);
                    htParams.Add("filename", fileName);
                    htParams.Add("filetypecode", Edoc_Code);
                    htParams.Add("filetype", Edoc_Code_Name);


                    IDocScanCtrlCallback run = null;
                    // This thread already holds the outer lock, so the inner locks on the same
                    // object re-enter the monitor instead of blocking.
                    lock (FormStaticCache.mainForm)
                    {
                        htResult = (Hashtable)FormStaticCache.mainForm.Invoke((run = new IDocScanCtrlCallback(() =>
                        {
                            return dsc.DoScan(htParams);
                        })));
                    }
                }
                // Only the exact string "000" counts as success. If the reply was empty, htResult
                // is null and this lookup throws into the catch, which fills ErrMsg.
                if (!"000".Equals(htResult["retcode"]))
                {
                    ErrMsg = string.Format("文件扫描失败 返回代码:{0},返回消息:{1}", htResult["retcode"], (string)htResult["retmessage"]);
                    return string.Empty;
                }
                {
                    //主线程执行
                    IDocScanCtrlCallback run = null;
                    if (!Directory.Exists(fileDir))
                    {
                        Directory.CreateDirectory(fileDir);
                    }
                    // The scan reply's digest is signed locally. The hex signature goes back to
                    // the library with the target path built from fileDir and fileName.
                    string digest = htResult["digest"].ToString();
                    string sign = GetDigest(digest);
                    Hashtable htSign = new Hashtable();
                    htSign.Add("filename", fileName);
                    htSign.Add("signedPdfPath", FileUtils.FormatPath(fileDir, fileName));
                    htSign.Add("sign", sign);
                    Hashtable htResult1;
                    lock (FormStaticCache.mainForm)
                    {
                        htResult1 = (Hashtable)FormStaticCache.mainForm.Invoke((run = new IDocScanCtrlCallback(() =>
                              {
                                  return dsc.DoSign(htSign);
                              })));
                    }
                    if ("000".Equals(htResult1["retcode"]))
                    {
                        filepath = FileUtils.FormatPath(fileDir, fileName);
                        ErrMsg = string.Empty;
                    }
                    else
                    {
                        ErrMsg = string.Format("文件扫描时加签失败,消息:{0},文件长度:{1}", htResult1["retmessage"], (string)htResult1["fileLength"]);
                        return string.Empty;
                    }
                }



            }
            catch (Exception ex)
            {
                // filepath is still empty at this point, so the caller sees the failure as an
                // empty return plus this message.
                ErrMsg = "ScanPdfAPI调用扫描报错:" + ex.Message;
            }
            finally
            {
                // Runs on every path, including the early returns. The library is therefore freed
                // after each attempt, and CusPdfScan.PdfScan probes it again before the next one.
                lock (FormStaticCache.mainForm)
                {
                    FormStaticCache.mainForm.Invoke(new IDocScanCtrlCallback(() =>
                    {
                        dsc.ScanCtrlFreeLib();
                        return null;
                    }));
                }
            }
            }
            return filepath;
        }

        /// <summary>
        /// Returning object lets one delegate type carry int, Hashtable, and calls that return only
        /// null.
        /// </summary>
        private delegate object IDocScanCtrlCallback();

        private static string GetDigest(string Digest)
        {
            //TelraLia 证书侧进行Hex转 换(切必分隔, 仅 A-F,0-9),转换成二进制数组
            byte[] bUserFull_cert = null;
            // Only pairs of uppercase hex digits match, so separators are skipped: "0A:FF" gives
            // bytes 10 and 255, and lowercase digits are ignored.
            MatchCollection m = Regex.Matches(Digest, "[A-F0-9]{2}");
            byte[] bData = new byte[m.Count];
            for (int i = 0; i < m.Count; i++)
            {
                bData[i] = byte.Parse(m[i].Value, System.Globalization.NumberStyles.HexNumber);
            }

            string sSignValue = "";
            // A nonzero signing status yields an empty string, which FileScan still sends as the
            // sign value.
            if (SignDataNoHashNoPEM(bData, out bUserFull_cert) != 0)
            {
                return sSignValue;
            }

            //TelraLia 证书侧, 转换成字符流(大写，无切分, 仅 A-F,0-9)
            if (bUserFull_cert != null)
            {
                for (var i = 0; i < bUserFull_cert.Length; i++)
                {
                    sSignValue += bUserFull_cert[i].ToString("X2");
                }
            }
            return sSignValue;
        }

        private static uint SignDataNoHashNoPEM(byte[] Data, out byte[] Sign)
        {
            Sign = null;
            string outerString;
            // The string output is discarded; only the status and the raw signature bytes are
            // passed on.
            uint res = WSSPSecureAPI.SpcSignDataNoHash(Data, out outerString, out Sign);
            return res;
        }



    }
}
