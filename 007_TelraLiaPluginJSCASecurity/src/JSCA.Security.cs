/*
 * Drives a smart-card cryptographic provider through Windows CryptoAPI: it opens a key container
 * whose certificate does not allow key encipherment, sets the signature PIN, and signs text with
 * SHA-1. All CryptoAPI handles live in static fields shared by every method, so the order of calls
 * matters. Opening (JSCAInitEnv or JSCAVerifyPIN) fills hCryptProv and hKey, JSCASignData reads
 * them and adds hHash, and _jsClearEnv releases them all. Public entry points hand private workers
 * to BaseTemplate.CheckArgsInvoike or JSCASecurityTemplate.AutoVerifyPasswdInvoike, and each
 * failure is turned into a ResultType by createErrResultType.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using TelraLia.Pub.BaseComponent.component;
using TelraLia.Pub.Utils;
using TelraLia.Pub.Utils.entity;
using TelraLia.Pub.Utils.helper;
using TelraLia.Pub.Utils.util;
using TelraLia.Pub.Utils.Win32;
using TelraLia.Plugin.Pub.Base.template;
using TelraLia.Plugin.JSCA.Security.norlatec.template;
using TelraLia.Plugin.JSCA.Security.norlatec.error;
using Newtonsoft.Json;
using System.Text;

namespace TelraLia.Plugin.JSCA.Security
{
    public class JSCASecurtiyAPI
    {

        /// <summary>
        /// One logger shared by every method of the class.
        /// </summary>
        private static LoggerHelper logger = new LoggerHelper("JSCASecurity");

        /// <summary>
        /// Both CryptAcquireContext calls pass this provider name, so enumeration and container
        /// opening address the same provider.
        /// </summary>
        private const String JSCA_PROVNAME = "IdeaBank Secucard Cryptographic Provider V1.0";

        public static Encoding utf8Encoding = System.Text.Encoding.UTF8;
        /// <summary>
        /// The signed bytes and the returned inDataBase64 both come from this encoding, so the
        /// signature covers the GB2312 bytes of the input text.
        /// </summary>
        public static Encoding gb2312Encoding = System.Text.Encoding.GetEncoding("gb2312");
        public static Encoding gbkEncoding = System.Text.Encoding.GetEncoding("gbk");

        /// <summary>
        /// Handle bound to the chosen container. _jsGetKeyInContainer sets it, hash creation and
        /// PIN setting use it, and _jsClearEnv releases it.
        /// </summary>
        public static IntPtr hCryptProv = IntPtr.Zero;
        /// <summary>
        /// Signature key of the chosen container; signing reads its certificate.
        /// </summary>
        public static IntPtr hKey = IntPtr.Zero;
        /// <summary>
        /// Hash handle created during signing and destroyed in _jsClearEnv.
        /// </summary>
        public static IntPtr hHash = IntPtr.Zero;
        // Container-less handle that carries the container enumeration across calls.
        private static IntPtr hEnumProv = IntPtr.Zero;

        //签名标签,加密标签
        private const String SIGN_LAB = "Digital Signature";
        private const String ENC_LAB = "Key Encipherment";
        private const String KEY_USE = "密钥用法";

        /// <summary>
        /// Leaves the handles open on success so later calls can use them.
        /// </summary>
        public static ResultType JSCAInitEnv(Dictionary<String, Object> args)
        {
            return BaseTemplate.CheckArgsInvoike(logger, args, JSCAError.Err70101, _CheckArgsInvoike_InitEnv);
        }

        /// <summary>
        /// On failure this returns a new error ResultType and leaves the passed one untouched.
        /// </summary>
        private static ResultType _CheckArgsInvoike_InitEnv(ref ResultType resultType)
        {
            bool bl = false;
            //开卡
            bl = _jsInitEnv();
            if (!bl)
            {
                return createErrResultType(JSCAError.Err70101);
            }
            resultType.Result = true;
            resultType.addData("成功!");
            return resultType;
        }

        /// <summary>
        /// Opens the key starting from the first container, after releasing any handles still
        /// held. Returns false when no container without an encryption certificate is found.
        /// </summary>
        public static bool _jsInitEnv() {
            bool bl = false;
            // Releasing first stops a repeated open from overwriting live handles without freeing
            // them.
            _jsClearEnv();
	        //取所有当前名称的容器
            bl = _jsGetKeyInContainer(Crypt32.CRYPT_FIRST);
	        return bl;
        }

        /// <summary>
        /// Walks the provider's containers starting at order (CRYPT_FIRST or CRYPT_NEXT). For each
        /// one it opens the container, takes the signature key and reads its certificate. If that
        /// certificate's key usage includes KeyEncipherment, it releases them and recurses with
        /// CRYPT_NEXT. Example: containers A (encryption certificate) then B (signing certificate)
        /// are tried as A, rejected, then B, giving true with B's handles in the fields. Any failed
        /// step returns false, and recursion depth equals the number of rejected containers.
        /// </summary>
        public static bool _jsGetKeyInContainer(int order){
            //获取当前USB key的私钥容器
            if (order == Crypt32.CRYPT_FIRST || hEnumProv == IntPtr.Zero)
            {
                if (hEnumProv != IntPtr.Zero)
                {
                    Crypt32.CryptReleaseContext(hEnumProv, 0);
                    hEnumProv = IntPtr.Zero;
                }
                // A null container opens the provider without a key container, only for
                // enumeration. CRYPT_SILENT stops the provider from showing UI.
                if (!Crypt32.CryptAcquireContext(out hEnumProv, null, JSCA_PROVNAME, Crypt32.PROV_RSA_FULL, Crypt32.CRYPT_MACHINE_KEYSET | Crypt32.CRYPT_SILENT))
                {
                    return false;
                }
            }

            // capacity is in/out. A name longer than the buffer makes the call fail, which ends
            // the search with false.
            uint capacity = 128;
            System.Text.StringBuilder sb = new System.Text.StringBuilder(128);

            //Get the first container. Use dwFlags=CRYPT_FIRST in all subsequent calls to CryptGetProvParam(),
            //then be equal to CRYPT_NEXT to get the remaining containers.
            if (!Crypt32.CryptGetProvParam(hEnumProv, Crypt32.PP_ENUMCONTAINERS, sb, ref capacity, order))
            {
                // This also fails once the enumeration has no more containers, so running out of
                // candidates returns false.
                return false;
            }           

            String strKeyContainerName = sb.ToString();
            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "枚举的容器名：" + strKeyContainerName);

            // This second acquire puts a handle bound to the enumerated container into
            // hCryptProv. The container-less handle stays in hEnumProv for the enumeration.
            if (!Crypt32.CryptAcquireContext(out hCryptProv, strKeyContainerName, JSCA_PROVNAME, Crypt32.PROV_RSA_FULL, Crypt32.CRYPT_MACHINE_KEYSET | Crypt32.CRYPT_SILENT))
            {
                return false;
            }

            //创建签名密钥对象             
            if (!Crypt32.CryptGetUserKey(hCryptProv, Crypt32.AT_SIGNATURE, out hKey))
            {
                 return false;
            }

            //读取证书密钥
            uint dataLen = 0;
            // Two-call pattern: the null buffer only returns the needed size in dataLen, and the
            // second call fills certData.
            if (!Crypt32.CryptGetKeyParam(hKey, Crypt32.KP_CERTIFICATE, null, ref dataLen, 0))
            {
                 return false;
            }

            byte[] certData = null;
            certData = new Byte[dataLen];
            if (!Crypt32.CryptGetKeyParam(hKey, Crypt32.KP_CERTIFICATE, certData, ref dataLen, 0))
            {
                 return false;
            }
            System.Security.Cryptography.X509Certificates.X509Certificate2 x509 = new System.Security.Cryptography.X509Certificates.X509Certificate2(certData);
            Dictionary<String, String> extMap = new Dictionary<string, string>();
            //获取证书扩展信息
            System.Security.Cryptography.X509Certificates.X509ExtensionCollection ec = x509.Extensions;
            // Only the formatted key-usage text is logged. The loop stops at the extension whose
            // friendly name equals KEY_USE, so a match depends on the friendly-name text the
            // system returns. A repeated friendly name before that point makes extMap.Add throw.
            for (int i = 0; i < ec.Count; i++)
            {
                byte[] extRawData = ec[i].RawData;
                System.Security.Cryptography.Oid oid = ec[i].Oid;
                System.Security.Cryptography.AsnEncodedData asnEncodedData = new System.Security.Cryptography.AsnEncodedData(oid, extRawData);
                if (!String.IsNullOrEmpty(oid.FriendlyName))
                {
                    extMap.Add(oid.FriendlyName, asnEncodedData.Format(false));
                    if (oid.FriendlyName.Equals(KEY_USE))
                    {
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "容器类型：" + asnEncodedData.Format(true));
                        break;
                    }
                }
            }

            // The decision uses the parsed KeyUsages flags, not the logged text. A certificate
            // without this extension, or one not parsed as X509KeyUsageExtension, is accepted.
            System.Security.Cryptography.X509Certificates.X509KeyUsageExtension keyUsageExt = ec["2.5.29.15"] as System.Security.Cryptography.X509Certificates.X509KeyUsageExtension;
            if (keyUsageExt != null)
            {
                if ((keyUsageExt.KeyUsages & System.Security.Cryptography.X509Certificates.X509KeyUsageFlags.KeyEncipherment) != 0)
                {
                    // The recursive call overwrites hKey and hCryptProv, so they are freed and
                    // zeroed first. This leaves each level holding no handles of its own.
                    if (hKey != IntPtr.Zero)
                    {
                        Crypt32.CryptDestroyKey(hKey);
                    }
                    if (hCryptProv != IntPtr.Zero)
                    {
                        Crypt32.CryptReleaseContext(hCryptProv, 0);
                    }
                    hKey = IntPtr.Zero;
                    hCryptProv = IntPtr.Zero;
                    // The result of the recursive call is what this call returns.
                    return _jsGetKeyInContainer(Crypt32.CRYPT_NEXT);
                }
            }            
            // The accepted container's handles stay in the static fields for later calls.
            return true;
        }

        public static ResultType JSCAInitEnvALL(Dictionary<String, Object> args)
        {
            return BaseTemplate.CheckArgsInvoike(logger, args, JSCAError.Err70101, _CheckArgsInvoike_InitEnvALL);
        }

        /// <summary>
        /// Opens and then always clears in finally, also on the error return. It only reports
        /// whether a suitable container can be opened and holds nothing afterwards.
        /// </summary>
        private static ResultType _CheckArgsInvoike_InitEnvALL(ref ResultType resultType)
        {
            bool bl = false;
            try
            {
                //开卡
                bl = _jsInitEnv();
                if (!bl)
                {
                    return createErrResultType(JSCAError.Err70101);
                }
                resultType.Result = true;
                resultType.addData("成功!");
                return resultType; 
            }
            finally
            {
                _jsClearEnv();
            }
        }

        public static ResultType JSCAClearEnv(Dictionary<String, Object> args)
        {
            return BaseTemplate.CheckArgsInvoike(logger, args, _CheckArgsInvoike_ClearEnv);
        }

        private static ResultType _CheckArgsInvoike_ClearEnv(ref ResultType resultType)
        {
            _jsClearEnv();
            resultType.Result = true;
            resultType.addData("成功!");
            return resultType; 
        }

        /// <summary>
        /// Destroys the hash, then the key, then releases the provider and the enumeration handle.
        /// Each field is reset to zero afterwards.
        /// </summary>
        public static void _jsClearEnv()
        {
            //关卡:将所有下层操作中耦合的对象释放，以释放USBKey资源
            if (hHash != IntPtr.Zero)
            {
				// The hash and key are created from hCryptProv, so they are destroyed before the
				// provider is released.
				Crypt32.CryptDestroyHash(hHash);
			}
			if (hKey != IntPtr.Zero)
			{
				Crypt32.CryptDestroyKey(hKey);
			}
			if (hCryptProv != IntPtr.Zero)
			{
				Crypt32.CryptReleaseContext(hCryptProv, 0);
			}
			if (hEnumProv != IntPtr.Zero)
			{
				Crypt32.CryptReleaseContext(hEnumProv, 0);
			}
			// Zeroing makes a second call a no-op and lets the opening code see that nothing is
			// held.
			hHash = IntPtr.Zero;
			hKey = IntPtr.Zero;
			hCryptProv = IntPtr.Zero;
			hEnumProv = IntPtr.Zero;
        }

        public static ResultType JSCASignData(Dictionary<String, Object> args)
        {
            // The anonymous delegate captures args so the worker can read inData alongside the
            // ResultType.
            return JSCASecurityTemplate.AutoVerifyPasswdInvoike(logger, args, delegate(ref ResultType resultType) { return _CheckArgsInvoike_SignData(args, ref resultType); }, "$_inData", "$_passwd");
        }
        
        private static ResultType _CheckArgsInvoike_SignData(Dictionary<String, Object> args, ref ResultType resultType)
        {
            // A missing key throws KeyNotFoundException, and a null value becomes an empty string
            // through Convert.ToString.
            String inData = Convert.ToString(args["inData"]);
            String retSignDataPEM = String.Empty;
            String retCertDataBase64 = String.Empty;
            //base64输入信息
            String retInDataBase64 = Convert.ToBase64String(gb2312Encoding.GetBytes(inData));
            //取证书base64
            uint dataLen = 0;
            // The signature key's certificate is returned with the signature so a verifier gets
            // the public key. It uses the same two-call size/fill pattern.
            if (!Crypt32.CryptGetKeyParam(hKey, Crypt32.KP_CERTIFICATE, null, ref dataLen, 0))
            {
                 return createErrResultType(JSCAError.Err70105);
            }

            byte[] certData = new Byte[dataLen];
            if (!Crypt32.CryptGetKeyParam(hKey, Crypt32.KP_CERTIFICATE, certData, ref dataLen, 0))
            {
                return createErrResultType(JSCAError.Err70105);
            }
            retCertDataBase64 = Convert.ToBase64String(certData);
            //摘要
            if (!Crypt32.CryptCreateHash(hCryptProv, Crypt32.CALG_SHA1, IntPtr.Zero, 0, out hHash))
            {
				 return createErrResultType(JSCAError.Err70107);
			}
			     
            byte[] hashData = gb2312Encoding.GetBytes(inData);
            uint hashDataLen = (uint)hashData.Length;
            if (!Crypt32.CryptHashData(hHash, hashData, hashDataLen, 0))
            {
                return createErrResultType(JSCAError.Err70107);
            }

            //签名
            uint retSignDataLen = 0;

            //取签名数据长度
            if (!Crypt32.CryptSignHash(hHash, Crypt32.AT_SIGNATURE, IntPtr.Zero, 0, null, ref retSignDataLen))
            {
                 return createErrResultType(JSCAError.Err70103);
            }
            //取签名数据
            byte[] retSignData = new Byte[retSignDataLen];
            if (!Crypt32.CryptSignHash(hHash, Crypt32.AT_SIGNATURE, IntPtr.Zero, 0, retSignData, ref retSignDataLen))
            {
                 return createErrResultType(JSCAError.Err70103);
            }
            //反转src数组的元素,产生一个大字节序数组
            System.Array.Reverse(retSignData);
            // signDataPEM is plain base64 with no PEM header or footer lines.
            retSignDataPEM = Convert.ToBase64String(retSignData);

            resultType.Result = true;

            // The result holds three strings: the base64 input, the signature and the certificate.
            Dictionary<String, String> retMap = new Dictionary<String, String>();
            retMap.Add("inDataBase64", retInDataBase64);
            retMap.Add("signDataPEM", retSignDataPEM);
            retMap.Add("certBase64", retCertDataBase64);

            resultType.addData(retMap);
            return resultType;
        }

        /// <summary>
        /// Bypasses the templates and does its own argument checks and logging. After a correct PIN
        /// the container handles stay open for signing.
        /// </summary>
        public static ResultType JSCAVerifyPIN(Dictionary<String, Object> args)
        {
            // Before logging, the password text is cut out of the JSON. Example: with password
            // "1234" the flag is passwd:" followed by 1234. The first 8 characters of the flag
            // (passwd:") are kept and the next 4 are skipped. If the flag is not found, a copy of
            // args with passwd emptied is encoded instead.
            String argsStr = JSON.encode(args);
            if (args.ContainsKey("passwd"))
            {
                String passwd = Convert.ToString(args["passwd"]);
                String flag = "passwd:\"" + passwd;
                int idx = argsStr.IndexOf(flag);
                if (idx >= 0)
                {
                    argsStr = argsStr.Substring(0, idx + 8) + argsStr.Substring(idx + 8 + passwd.Length);
                }
                else
                {
                    Dictionary<String, Object> logArgs = new Dictionary<String, Object>(args);
                    logArgs["passwd"] = "";
                    argsStr = JSON.encode(logArgs);
                }
            }

            logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "输入参数:args=" + argsStr);
            ResultType resultType = new ResultType();
            try
            {
                // A non-string passwd value throws on the cast and ends in the catch block with
                // Err60000.
                if (args.ContainsKey("passwd")
                    && !String.IsNullOrEmpty((String)args["passwd"]))
                {
                    //开卡
                    if (!_jsInitEnv())
                    {
                        return createErrResultType(JSCAError.Err70101);
                    }
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "江苏CA开卡完成.");

                    // 获取口令
                    String passwd = Convert.ToString(args["passwd"]);
                    // 验证口令
                    ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                    // ASCIIEncoding turns non-ASCII PIN characters into '?'. A rejected PIN
                    // returns Err70102.
                    if (!Crypt32.CryptSetProvParam(hCryptProv, Crypt32.PP_SIGNATURE_PIN, asciiEncoding.GetBytes(passwd), 0))
                    {
                        return createErrResultType(JSCAError.Err70102);
                    }
                    resultType.Result = true;
                    resultType.addData("成功!");

                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                else
                {
                    // A missing or empty passwd is rejected with Err50000 before the card is
                    // touched.
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数:passwd");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception ex)
            {
                resultType.Result = false;
                resultType.addError("Cus:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);

                logger.WriteErrLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), ex);
                return resultType;
            }
        }

        /// <summary>
        /// Maps a JSCA code to its message and appends the last Win32 error in hex. Example: error
        /// 5 is appended as 0x5. That error reflects the most recent P/Invoke failure on the
        /// thread, so this must be called right after the failing Crypt32 call.
        /// </summary>
        public static ResultType createErrResultType(String errCode)
        {
            String msg = String.Empty;
            switch (errCode)
            {
                case JSCAError.Err70101:
                    msg = "开卡失败";
                    break;
                case JSCAError.Err70102:
                    msg = "验证口令失败";
                    break;
                case JSCAError.Err70103:
                    msg = "签名失败";
                    break;
                case JSCAError.Err70105:
                    msg = "获取签名证书失败";
                    break;
                case JSCAError.Err70107:
                    msg = "获取摘要失败";
                    break;
                // Unknown codes carry only the system error text.
                default:
                    msg = "";
                    break;
            }
            msg = msg + "系统错误码:" + String.Format("0x{0:x}", Marshal.GetLastWin32Error());

            ResultType resultType = new ResultType();
            resultType.Result = false;
            // The message is added first and the code second. Callers compare the code as text.
            resultType.addError(msg);
            resultType.addError(errCode);
            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
            return resultType;
        }
    }
}
