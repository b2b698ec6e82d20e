/*
 * Wraps the DS20SignLib signing control in static methods for USB key detection, certificate
 * selection and inspection, message and file signing and verification, and public-key and
 * symmetric encryption. Most certificate methods call GetCurrCert, which passes the shared Index
 * to GetCert. If that index is out of range, GetCert opens the control's certificate selection
 * instead. ListCertsNames sets Index when exactly one certificate passes its filter; otherwise
 * callers assign Index themselves, for example from SelectCertBox. When no certificate is
 * obtained, methods return "", false, -1 or an empty dictionary rather than throwing.
 * Verification, key generation and symmetric file methods work on the control directly and ignore
 * Index.
 */
using TelraLia.Pub.Utils.helper;
using DS20SignLib;
using System;
using System.Collections.Generic;
using System.Text;

namespace TelraLia.GARNEZO.Security
{
    /// <summary>
    /// Every public method creates its own COM control and releases it in finally. The only state
    /// kept between calls is the static certificate index, which is shared by all callers in the
    /// process. Only a real COM object is released; the DS20SignLib stand-in is a managed object.
    /// </summary>
    public class GFASecurityAPI
    {
        /// <summary>
        /// -1 means no certificate is chosen yet. GetCert treats it, and any index at or past the
        /// certificate count, as a request to open the selection dialog. Because it is volatile, a
        /// value written by one thread is seen by the next read on another thread.
        /// </summary>
        private static volatile int _index = -1;

        private static LoggerHelper logger = new LoggerHelper("GarnezoSecurity");

        /// <summary>
        /// 检测KEY，如果和CapiCtl控件绑定CSP,指定 GFACSP11.dll 是可以检测到设备的
        /// </summary>
        [STAThread]
        public static int DetectKey()
        {
            // Each call builds a fresh control and passes it the CSP library name. The finally
            // block still runs when DetectKey throws, so the release check is never skipped.
            DS20SignLib.IDS20SignCtl inst = new DS20SignLib.DS20SignCtlClass();
            try
            {
                // 返回 -1: 没有检测到设备
                //      0: 检测到USBKEY
                //      1: 检测到智能卡
                //      2: 检测到软证书
                return inst.DetectKey("GFACSP11.dll");
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }
        /// <summary>
        /// 获得USBKEY的序列号，必须为 0 的USB KEY才可获取到
        /// </summary>
        public static string GetFTKeySN()
        {
            // Whatever string the control returns is passed through unchanged; nothing here checks
            // that a key is present first.
            DS20SignLib.IDS20SignCtl inst = new DS20SignLib.DS20SignCtlClass();
            try
            {
                return inst.GetFTKeySN();
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }

        /// <summary>
        /// 选择证书
        /// </summary>
        /// <returns>选中的证书序号</returns>
        public static int SelectCertBox()
        {
            DS20SignLib.IDS20SignCtl inst = new DS20SignLib.DS20SignCtlClass();
            try
            {
                // The index chosen in the dialog is only returned, not written to Index. A caller
                // that wants later calls to use that certificate must assign Index with it.
                return inst.Certificates.Select();
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }
        /// <summary>
        /// 获取当前证书的索引值
        /// </summary>
        /// <returns>当前证书的索引值</returns>
        public static int Index
        {
            // Reads and writes go straight to the static field, so setting Index from any caller
            // changes which certificate every later operation in the process uses.
            get { return GFASecurityAPI._index; }
            set { GFASecurityAPI._index = value; }
        }
        /// <summary>
        /// 列出当前USB中证书名称
        /// </summary>
        /// <returns>当前USB中证书名称</returns>
        public static Dictionary<int, string> ListCertsNames()
        {
            DS20SignLib.IDS20SignCtl inst = new DS20SignLib.DS20SignCtlClass();
            try
            {
                // The collection is read from this method's own control, but each certificate
                // below is fetched through GetCert, which builds its own control.
                DS20SignLib.Certificates icerts = inst.Certificates;
                Dictionary<int, string> retval = new Dictionary<int, string>();
                // With no certificates the loop is skipped and an empty dictionary is returned;
                // Index is left unchanged.
                if (icerts.Count > 0)
                {
                    for (int i = 0; i < icerts.Count; i++)
                    {
                        // i is always within the count here, so GetCert takes its direct lookup
                        // path and never opens the selection dialog.
                        DS20SignLib.Certificate icert = GetCert(i);

                        // Only certificates with no CRL URL, or one containing the listed host,
                        // are kept. Others are left out, but their positions still count, so
                        // dictionary keys can have gaps.
                        if (string.IsNullOrEmpty(icert.CRLUrl) || icert.CRLUrl.Contains("gfapki.com.cn"))
                        {
                            // Each value is the common name and key usage joined by "-".
                            // GetCertMyName matches on this same format.
                            string name = icert.CommonName + "-" + icert.KeyUsage;
                            // The key is the certificate's position in the control's collection,
                            // so it can be assigned to Index as it is. For example, with three
                            // certificates where only the second passes, the result is {1: name}.
                            retval[i] = name;
                        }
                    }
                }
                // Index is auto-selected only when exactly one certificate qualifies. With zero or
                // several, the previous Index stays, and a later call with an out-of-range Index
                // opens the dialog.
                if (retval.Count == 1)
                {
                    foreach (var kv in retval)
                    {
                        GFASecurityAPI.Index = kv.Key;
                    }

                }
                return retval;
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }
        /// <summary>
        /// 检验USB KEY的PIN值
        /// </summary>
        /// <param name="pin">要验证的PIN值</param>
        /// <returns>0: 验证成功，
        ///-1：验证失败，
        ///-2：查找文件失败，
        ///-3: 加载DLL失败，
        ///-4：USB key没有插入</returns>
        public static int CheckUsbKeyPin(string pin)
        {
            DS20SignLib.IDS20SignCtl inst = new DS20SignLib.DS20SignCtlClass();
            try
            {
                // The certificate comes from GetCurrCert, so an unset Index opens the selection
                // dialog before the PIN is checked.
                DS20SignLib.Certificate cert = GetCurrCert();
                if (cert == null)
                {
                    // This -1 has the same value the control uses for a failed PIN check, so a
                    // caller cannot tell "no certificate chosen" from "wrong PIN" by the return
                    // value.
                    return -1;
                }

                return cert.CSPCheckUsbKeyPin(pin);
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }
        /// <summary>
        /// 检查当前证书是否有私钥
        /// </summary>
        /// <returns>检查结果，0-不存在，1-存在</returns>
        public static int HasPrivateKey()
        {
            DS20SignLib.IDS20SignCtl inst = new DS20SignLib.DS20SignCtlClass();
            try
            {
                DS20SignLib.Certificate cert = GetCurrCert();
                if (cert == null)
                {
                    // -1 lies outside the 0/1 range the control returns, so callers that only test
                    // for 1 treat a missing certificate as "no private key".
                    return -1;
                }

                return cert.HasPrivateKey();
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }
        /// <summary>
        /// 弹窗显示证书信息
        /// </summary>
        public static void ViewCert()
        {
            DS20SignLib.IDS20SignCtl inst = new DS20SignLib.DS20SignCtlClass();
            try
            {
                DS20SignLib.Certificate cert = GetCurrCert();
                if (cert == null)
                {
                    // Cancelling the selection, or having no certificate, skips the viewer without
                    // an error.
                    return;
                }
                cert.View();
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }
        /// <summary>
        /// 验证证书是否有效
        /// </summary>
        /// <param name="flag">验证标志,目前取值如下：
        /// 0: 将查证书有效期、签名等
        /// </param>
        /// <returns>验证结果：
        /// 0: 有效
        /// 1: 已经过期
        /// 2: 还没有生效
        /// 3: 非法颁发者
        /// 5: 签名错误
        /// 6: 没有CRL文件；
        /// 7: 存在于CRL中
        /// 8: CRL已过期
        /// 9: 证书未知错误
        /// -2：DLL验证出错
        /// -1：验证出错
        /// </returns>
        public static int VerifyValid(int flag, object exArg)
        {
            DS20SignLib.IDS20SignCtl inst = new DS20SignLib.DS20SignCtlClass();
            try
            {
                DS20SignLib.Certificate cert = GetCurrCert();
                if (cert == null)
                {
                    // Same value as the control's own "verification error" result, so the two
                    // cases return the same code.
                    return -1;
                }
                return cert.VerifyValid(flag, exArg);
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }
        /// <summary>
        /// 检查是否到期
        /// </summary>
        public static int CheckRemainingDaysValid()
        {
            DS20SignLib.IDS20SignCtl inst = new DS20SignLib.DS20SignCtlClass();
            try
            {
                DS20SignLib.Certificate cert = GetCurrCert();
                if (cert == null)
                {
                    return -1;
                }
                // The constant 5 and the current local time are passed straight to the control,
                // and its result is returned unchanged.
                return cert.CheckRemainingDaysValid(5u, DateTime.Now);
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }
        /// <summary>
        /// 获取证书的Base64编码
        /// </summary>
        public static string GetEncodedCert()
        {
            DS20SignLib.IDS20SignCtl inst = new DS20SignLib.DS20SignCtlClass();
            try
            {
                DS20SignLib.Certificate cert = GetCurrCert();
                if (cert == null)
                {
                    // An empty string stands for "no certificate". Callers must check for it
                    // before using the result as Base64.
                    return "";
                }
                return cert.GetEncodedCert(CERT_ENCODING.CERTENCODING_BASE64);
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }
        /// <summary>
        /// 获取证书信息
        /// </summary>
        public static Dictionary<string, string> GetCertInfo()
        {
            DS20SignLib.IDS20SignCtl inst = new DS20SignLib.DS20SignCtlClass();
            try
            {
                // The dictionary is created first so the no-certificate path can return it empty
                // instead of null.
                Dictionary<string, string> certInfo = new Dictionary<string, string>();
                DS20SignLib.Certificate cert = GetCurrCert();
                if (cert == null)
                {
                    return certInfo;
                }

                certInfo["CommonName"] = cert.CommonName;
                certInfo["Subject"] = cert.Subject;
                certInfo["Issuer"] = cert.Issuer;
                certInfo["SerialNumber"] = cert.SerialNumber;
                // Both validity dates use a fixed 24-hour format that does not depend on culture,
                // e.g. "2020-01-02 13:04:05".
                certInfo["ValidFrom"] = cert.ValidFrom.ToString("yyyy-MM-dd HH:mm:ss");
                certInfo["ValidTo"] = cert.ValidTo.ToString("yyyy-MM-dd HH:mm:ss");
                // Every RDN lookup passes 0 as the first argument and a different number as the
                // second. Each dictionary key is tied only to the number written beside it.
                certInfo["CERT_OU"] = cert.GetCertRDN(0, 3);
                certInfo["CERT_O"] = cert.GetCertRDN(0, 2);
                certInfo["CERT_L"] = cert.GetCertRDN(0, 1);
                certInfo["CERT_E"] = cert.GetCertRDN(0, 4);
                certInfo["CERT_C"] = cert.GetCertRDN(0, 5);
                certInfo["CERT_S"] = cert.GetCertRDN(0, 6);
                certInfo["CERT_STREET"] = cert.GetCertRDN(0, 7);
                certInfo["CERT_T"] = cert.GetCertRDN(0, 8);
                certInfo["CERT_G"] = cert.GetCertRDN(0, 9);
                certInfo["CERT_I"] = cert.GetCertRDN(0, 0);
                certInfo["CERT_SN"] = cert.GetCertRDN(0, 11);
                certInfo["CERT_DC"] = cert.GetCertRDN(0, 12);
                return certInfo;
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }
        /// <summary>
        /// 签名，返回PKCS7数据包，PKCS7数据包包括签名数据以及证书本身
        /// </summary>
        public static string SignMessage(string msg, bool option)
        {
            IDS20SignCtl inst = new DS20SignCtlClass();
            try
            {
                DS20SignLib.Certificate cert = GetCurrCert();
                if (cert == null)
                {
                    return "";
                }
                // The boolean option is mapped to 1 or 0 for the control. The PKCS7 string it
                // returns, or "" when there is no certificate, is what VerifyMsg takes as p7Msg.
                return cert.SignMessage(msg, option ? 1 : 0);
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }
        /// <summary>
        /// 验签，可验证由 SignMessage返回的PKCS7 数据包
        /// </summary>
        public static bool VerifyMsg(string p7Msg, string rawMsg, bool option)
        {
            IDS20SignCtl inst = new DS20SignCtlClass();
            try
            {
                // Verification does not use Index. The signer certificate is taken from the
                // package itself, and the same 1/0 option mapping as SignMessage is passed along
                // with the raw message.
                Certificate cert = inst.VerifyMsg(p7Msg, option ? 1 : 0, rawMsg);
                // Success is judged only by whether the control returned a signer certificate. No
                // certificate field is compared against the current one.
                return cert != null;
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }
        /// <summary>
        /// 电子文件签名
        /// </summary>
        public static string EnvelopedSignFile(string fileFullPath)
        {
            IDS20SignCtl inst = new DS20SignCtlClass();
            try
            {
                DS20SignLib.Certificate cert = GetCurrCert();
                if (cert == null)
                {
                    return "";
                }
                // Returns the control's signed package for the file. EnvelopedVerifyFile takes
                // that package together with the same file path.
                return cert.EnvelopedSignFile(fileFullPath);
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }
        /// <summary>
        /// 电子文件验签
        /// </summary>
        public static bool EnvelopedVerifyFile(string p7Msg, string fileFullPath)
        {
            IDS20SignCtl inst = new DS20SignCtlClass();
            try
            {
                DS20SignLib.Certificate cert = inst.EnvelopedVerifyFile(p7Msg, fileFullPath);
                // As with VerifyMsg, a non-null signer certificate counts as success, and no
                // certificate selection is needed.
                return cert != null;
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }
        /// <summary>
        /// 加密数据（公钥加密）
        /// </summary>
        public static string DirectCryptPubKey(string msg)
        {
            IDS20SignCtl inst = new DS20SignCtlClass();
            try
            {
                DS20SignLib.Certificate cert = GetCurrCert();
                if (cert == null)
                {
                    return "";
                }
                // The length passed is the message's UTF-8 byte count, not its character count.
                // For example, "abc" gives 3, while two CJK characters give 6. A null msg makes
                // GetByteCount throw ArgumentNullException.
                return cert.DirectCryptPubKey(msg, System.Text.Encoding.UTF8.GetByteCount(msg));
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }
        /// <summary>
        /// 解密数据（私钥解密）
        /// </summary>
        public static string DirectDecryptPriKey(string msg)
        {
            IDS20SignCtl inst = new DS20SignCtlClass();
            try
            {
                DS20SignLib.Certificate cert = GetCurrCert();
                if (cert == null)
                {
                    return "";
                }
                // Uses the same UTF-8 byte-count rule as DirectCryptPubKey, applied to the input
                // string as given.
                return cert.DirectDecryptPriKey(msg, System.Text.Encoding.UTF8.GetByteCount(msg));
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }
        /// <summary>
        /// 文件加密（公钥加密）
        /// </summary>
        public static bool CryptFilePubKey(string inFile, string outFile)
        {
            IDS20SignCtl inst = new DS20SignCtlClass();
            try
            {
                DS20SignLib.Certificate cert = GetCurrCert();
                if (cert == null)
                {
                    return false;
                }
                int ret = cert.CryptFilePubKey(inFile, outFile);
                // Any non-zero code from the control becomes true and 0 becomes false. The exact
                // code is not returned.
                return ret != 0;
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }
        /// <summary>
        /// 文件解密（私钥解密）
        /// </summary>
        public static bool DecryptFilePriKey(string inFile, string outFile)
        {
            IDS20SignCtl inst = new DS20SignCtlClass();
            try
            {
                DS20SignLib.Certificate cert = GetCurrCert();
                if (cert == null)
                {
                    return false;
                }
                int ret = cert.DecryptFilePriKey(inFile, outFile);
                return ret != 0;
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }
        /// <summary>
        /// 产生对称密钥，返回base64的对称密钥
        /// </summary>
        public static string GenertKey()
        {
            IDS20SignCtl inst = new DS20SignCtlClass();
            try
            {
                // The key string returned here is what SymEncryptFile and SymDecryptFile take as
                // key. Neither of them uses a certificate or Index.
                return inst.GenertKey();
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }
        /// <summary>
        /// 对称加密文件
        /// </summary>
        public static bool SymEncryptFile(string inFile, string outFile, string key)
        {
            IDS20SignCtl inst = new DS20SignCtlClass();
            try
            {
                // Non-zero from the control counts as success, which matches the certificate file
                // methods above.
                int ret = inst.SymEncryptFile(inFile, outFile, key);
                return ret != 0;
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }
        /// <summary>
        /// 对称解密文件
        /// </summary>
        public static bool SymDecryptFile(string inFile, string outFile, string key)
        {
            IDS20SignCtl inst = new DS20SignCtlClass();
            try
            {
                int ret = inst.SymDecryptFile(inFile, outFile, key);
                return ret != 0;
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }
        #region 内部私有方法
        /// <summary>
        /// 获取当前证书
        /// </summary>
        private static DS20SignLib.Certificate GetCurrCert()
        {
            // Index is read once and handed over. Any dialog choice made inside GetCert is not
            // written back to Index, so the next call prompts again.
            return GetCert(Index);
        }
        /// <summary>
        /// 获取指定索引处的证书
        /// </summary>
        /// <param name="index">证书索引</param>
        /// <returns>指定索引处的证书</returns>
        private static DS20SignLib.Certificate GetCert(int index)
        {
            DS20SignLib.IDS20SignCtl inst = new DS20SignLib.DS20SignCtlClass();
            try
            {
                // A negative index or one at or past the count takes the interactive path. For
                // example, Index = -1 with two certificates always opens the dialog.
                if (index < 0 || index >= inst.Certificates.Count)
                {
                    index = inst.Certificates.Select();
                    // A negative result from the dialog, such as a cancel, gives null, and every
                    // public caller turns that into its own sentinel return value.
                    if (index >= 0)
                    {
                        return inst.Certificates.GetCertByIndexEx(index);
                    }
                    return null;
                }
                // The in-range path returns the certificate directly, without any user
                // interaction.
                return inst.Certificates.GetCertByIndexEx(index);
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }
        /// <summary>
        /// 获取指定名称的证书
        /// </summary>
        /// <param name="name">证书名称</param>
        /// <returns>指定名称的证书</returns>
        private static DS20SignLib.Certificate GetCertMyName(string name)
        {
            DS20SignLib.IDS20SignCtl inst = new DS20SignLib.DS20SignCtlClass();
            try
            {
                DS20SignLib.Certificates icerts = inst.Certificates;
                // The search is linear and returns the first certificate whose name matches.
                // Unlike ListCertsNames, it applies no CRL filter.
                for (int i = 0; i < icerts.Count; i++)
                {
                    DS20SignLib.Certificate cert = icerts.GetCertByIndexEx(i);
                    // The name is built in the same "CommonName-KeyUsage" format as
                    // ListCertsNames, so a value from that dictionary can be matched here.
                    string certname = cert.CommonName + "-" + cert.KeyUsage;
                    if (certname.Equals(name))
                    {
                        return cert;
                    }
                }
                // No match, or an empty collection, returns null instead of opening the selection
                // dialog.
                return null;
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(inst)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inst);
            }
        }
        #endregion
    }
}
