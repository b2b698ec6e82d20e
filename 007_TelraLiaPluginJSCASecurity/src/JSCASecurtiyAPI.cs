/*
 * Opens a signing session on a smart-card cryptographic service provider through the Win32
 * CryptoAPI, applies its PIN, signs text with the card's signature key, and closes the session
 * again. _jsInitEnv first clears old handles. _jsGetKeyInContainer then walks the provider's
 * containers and keeps the first one whose certificate lacks the key-encipherment usage. The
 * provider, key and later hash handles stay in static fields. JSCASignData reads hKey and
 * hCryptProv, so a session must be open before it signs, either from the PIN it is passed or from
 * an earlier JSCAVerifyPIN. _jsClearEnv releases every handle and resets the fields to zero.
 */
using TelraLia.Pub.Utils.entity;
using TelraLia.Pub.Utils.helper;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using TelraLia.Pub.Utils.util;
using TelraLia.Plugin.Pub.Base.template;
using TelraLia.Plugin.JSCA.Security.norlatec.template;
using TelraLia.Plugin.JSCA.Security.norlatec.error;
using static TelraLia.Pub.Utils.Win32.Crypt32;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace TelraLia.Plugin.JSCA.Security
{
    public class JSCASecurtiyAPI
    {    
        /// <summary>
        /// The "type" argument picks the provider: type 1 selects JSCA_PROVNAME_1, and any other or
        /// missing value selects JSCA_PROVNAME_0.
        /// </summary>
        private const string JSCA_PROVNAME_0 = "IdeaBank Secucard Cryptographic Provider V1.0";
        private const string JSCA_PROVNAME_1 = "HaiTai Cryptographic Service Provider 20575";
        private const string SIGN_LAB = "Digital Signature";
        /// <summary>
        /// Compared with each certificate extension's friendly name in _jsGetKeyInContainer; the
        /// scan of extensions stops at the first match.
        /// </summary>
        private const string KEY_USE = "密钥用法";

     
        private static LoggerHelper logger = new LoggerHelper("JSCASecurity");
        public static System.Text.Encoding utf8Encoding = System.Text.Encoding.UTF8;
        /// <summary>
        /// Signing hashes the GB2312 bytes of the input, so characters outside that code page are
        /// replaced before hashing.
        /// </summary>
        public static System.Text.Encoding gb2312Encoding = System.Text.Encoding.GetEncoding("gb2312");
        public static System.Text.Encoding gbkEncoding = System.Text.Encoding.GetEncoding("gbk");


        /// <summary>
        /// Opens a session and leaves it open, so later calls that pass no PIN, such as
        /// JSCASignData, can use the stored handles.
        /// </summary>
        public static ResultType JSCAInitEnv(Dictionary<string, object> args)
        {
            return BaseTemplate.CheckArgsInvoike(logger, args, JSCAError.Err70101, (ref ResultType resultType) => {
                bool ret = false;
                int type = 0;
                if (args.ContainsKey("type") &&
                   Convert.ToInt32(args["type"]) == 1)
                {
                    type = 1;
                }
                ret = _jsInitEnv(type);
                if (!ret)
                {
                    return createErrResultType(JSCAError.Err70101);
                }

                resultType.Result = true;
                resultType.addData("成功!");
                return resultType;
                
            }
            );
        }

        /// <summary>
        /// Releases the handles of any earlier session before enumerating from the first container,
        /// so repeated calls do not leave old handles open. Returns false when no container yields
        /// a usable signing certificate.
        /// </summary>
        public static bool _jsInitEnv(int type)
        {
            bool ret = false;
            _jsClearEnv();
            ret = _jsGetKeyInContainer(CRYPT_FIRST,type);

            return ret;
        }

        /// <summary>
        /// Recursive. Each call reads one container name (CRYPT_FIRST on the first call, CRYPT_NEXT
        /// afterwards), opens that container, loads its signature key and certificate, and then
        /// keeps it or moves on. A failure returns false and leaves any opened handles in the
        /// fields for _jsClearEnv to release. When the enumeration runs out, CryptGetProvParam
        /// fails and the result is false.
        /// </summary>
        public static bool _jsGetKeyInContainer(int order,int type)
        {
            String provName;
            if(type == 1)
            {
                provName = JSCA_PROVNAME_1;
            }
            else
            {
                provName = JSCA_PROVNAME_0;
            }

            // The first acquire has no container name, only to enumerate containers; its handle is
            // kept in hEnumProv, so CRYPT_NEXT continues the same enumeration.
            if (order == CRYPT_FIRST && !CryptAcquireContext(out hEnumProv, null, provName, PROV_RSA_FULL, CRYPT_MACHINE_KEYSET | CRYPT_SILENT))
            {
                return false;
            }

            // dwCount passes the 128-character buffer size in and receives the name length back; a
            // longer container name makes the call fail and ends the search with false.
            uint dwCount = 128;
            System.Text.StringBuilder szContainerName = new System.Text.StringBuilder(128);
            if (!CryptGetProvParam(hEnumProv, PP_ENUMCONTAINERS, szContainerName, ref dwCount, order))
            {

                return false;
            }

            string containerName = szContainerName.ToString();
            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "枚举的容器名：" + containerName);

            // Reopens the same provider bound to the enumerated container. This handle, not
            // hEnumProv, is the one that signs and receives the PIN.
            if (!CryptAcquireContext(out hCryptProv, containerName, provName, PROV_RSA_FULL, CRYPT_MACHINE_KEYSET | CRYPT_SILENT))
            {
                return false;
            }


            // Only the AT_SIGNATURE key pair is loaded. A container without one fails here and
            // ends the whole search, rather than moving on to the next container.
            if (!CryptGetUserKey(hCryptProv, AT_SIGNATURE, out hKey))
            {
                return false;
            }

            // Two-call pattern: the first call, with a null buffer, only reports the certificate's
            // byte size in size, and the second fills a buffer of exactly that size.
            uint size = 0;
            if (!CryptGetKeyParam(hKey, KP_CERTIFICATE, null, ref size, 0))
            {
                return false;
            }

            byte[] cert = null;
            cert = new byte[size];
            if (!CryptGetKeyParam(hKey, KP_CERTIFICATE, cert, ref size, 0))
            {
                return false;
            }

            // The DER bytes are parsed so the certificate's extensions can be inspected below.
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert2 = new System.Security.Cryptography.X509Certificates.X509Certificate2(cert);
            var extDict = new Dictionary<string, string>();
            var certExts = cert2.Extensions;
            for (int i = 0; i < certExts.Count; i++)
            {
                byte[] rawData = certExts[i].RawData;
                Oid extOid = certExts[i].Oid;
                AsnEncodedData data = new AsnEncodedData(extOid, rawData);

                // Extensions without a friendly name are skipped. The loop logs the formatted key
                // usage of the first extension whose friendly name equals KEY_USE and stops there.
                if (!String.IsNullOrEmpty(extOid.FriendlyName))
                {
                    extDict.Add(extOid.FriendlyName, data.Format(false));
                    if (extOid.FriendlyName.Equals(KEY_USE))
                    {
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "容器类型：" + data.Format(true));
                        break;
                    }
                }
            }

            // An encipherment container holds the wrong key for signing, so its handles are closed
            // and the next container is tried; its result is this call's result.
            var keyUsage = certExts["2.5.29.15"] as System.Security.Cryptography.X509Certificates.X509KeyUsageExtension;
            // Example: a certificate with DigitalSignature | KeyEncipherment is skipped, because
            // any set KeyEncipherment bit sends the search on. A certificate with no key-usage
            // extension gives null and is accepted.
            if(keyUsage != null && (keyUsage.KeyUsages & System.Security.Cryptography.X509Certificates.X509KeyUsageFlags.KeyEncipherment) != 0)
            {
                if (hKey != IntPtr.Zero)
                {
                    CryptDestroyKey(hKey);
                }

                if (hCryptProv != IntPtr.Zero)
                {
                    CryptReleaseContext(hCryptProv, 0);
                }
                // The fields are zeroed so _jsClearEnv does not release these handles a second
                // time.
                hKey = IntPtr.Zero;
                hCryptProv = IntPtr.Zero;
                return _jsGetKeyInContainer(CRYPT_NEXT,type);
            }

            return true;
        }

        /// <summary>
        /// Works like JSCAInitEnv, but finally closes the session whether or not opening succeeded.
        /// The call therefore only reports whether a signing container can be opened, and leaves no
        /// handles behind.
        /// </summary>
        public static ResultType JSCAInitEnvALL(Dictionary<string, object> args)
        {
            return BaseTemplate.CheckArgsInvoike(logger, args, JSCAError.Err70101, (ref ResultType resultType) => {
                bool ret = false;
                try
                {
                    int type = 0;
                    if (args.ContainsKey("type") &&
                    Convert.ToInt32(args["type"]) == 1)
                    {
                        type = 1;
                    }
                    ret = _jsInitEnv(type);
                    if (!ret)
                    {
                        return createErrResultType(JSCAError.Err70101);
                    }

                    resultType.Result = true;
                    resultType.addData("成功!");
                    return resultType;
                }
                finally {
                    
                    _jsClearEnv();

                }
            }
            );
        }

        /// <summary>
        /// Closes any open session. With no session open it still reports success, because
        /// _jsClearEnv skips handles that are zero.
        /// </summary>
        public static ResultType JSCAClearEnv(Dictionary<string, object> args)
        {
           return BaseTemplate.CheckArgsInvoike(logger, args, (ref ResultType resultType) => {
                _jsClearEnv();
                resultType.Result = true;
                resultType.addData("成功!");
                return resultType;
            });
        }

        /// <summary>
        /// Releases in dependent order: the hash before the key, the key before the provider that
        /// owns it, and the enumeration handle last. Each field is then set to zero, so a second
        /// call does nothing.
        /// </summary>
        public static void _jsClearEnv()
        {
            if (hHash != IntPtr.Zero)
            {
                CryptDestroyHash(hHash);
            }

            if (hKey != IntPtr.Zero)
            {
                CryptDestroyKey(hKey);
            }

            if (hCryptProv != IntPtr.Zero)
            {
                CryptReleaseContext(hCryptProv, 0);
            }

            if (hEnumProv != IntPtr.Zero)
            {
                CryptReleaseContext(hEnumProv, 0);
            }
            hHash = IntPtr.Zero;
            hKey = IntPtr.Zero;
            hCryptProv = IntPtr.Zero;
            hEnumProv = IntPtr.Zero;
        }

        /// <summary>
        /// Signs the text in "inData" with the session's signature key. AutoVerifyPasswdInvoike
        /// opens the session and applies the PIN when "passwd" is non-empty; otherwise hKey and
        /// hCryptProv must already hold a session from an earlier call. The result holds the input
        /// bytes, the signature and the certificate, each Base64-encoded.
        /// </summary>
        public static ResultType JSCASignData(Dictionary<string, object> args)
        {
            return JSCASecurityTemplate.AutoVerifyPasswdInvoike(logger, args, (ref ResultType resultType) => {
                string inData = Convert.ToString(args["inData"]);
                string certBase64 = string.Empty;
                string signDataPem = string.Empty;
                // The Base64 echo of the input gives the GB2312 bytes that the hash below covers.
                string inDataBase64 = System.Convert.ToBase64String(gb2312Encoding.GetBytes(inData)); 

                // The certificate is read again from hKey with the same size-then-fill calls, so
                // the caller receives the certificate that verifies this signature.
                uint size = 0;
                if (!CryptGetKeyParam(hKey, KP_CERTIFICATE, null, ref size, 0))
                {
                    return createErrResultType(JSCAError.Err70105);
                }

                byte[] cert = new byte[size];
                if (!CryptGetKeyParam(hKey, KP_CERTIFICATE, cert, ref size, 0))
                {
                    return createErrResultType(JSCAError.Err70105);
                }

                certBase64 = System.Convert.ToBase64String(cert);
                // The hash handle is kept in the static hHash, so it is destroyed by _jsClearEnv
                // when the session closes, not in this method.
                if (!CryptCreateHash(hCryptProv, CALG_SHA1, IntPtr.Zero, 0, out hHash))
                {
                    return createErrResultType(JSCAError.Err70107);
                }


                // SHA-1 runs over the GB2312 bytes, the same bytes returned in inDataBase64, so a
                // verifier must hash those bytes and not a UTF-8 form of the text.
                var pbBuffer = gb2312Encoding.GetBytes(inData);
                uint count = (uint) pbBuffer.Length;
                if (!CryptHashData(hHash, pbBuffer, count, 0))
                {
                    return createErrResultType(JSCAError.Err70107);
                }

                // Sizing call: a null buffer makes CryptSignHash report the signature length in
                // outSignLen, for example 128 bytes for a 1024-bit RSA key. The second call writes
                // the signature itself.
                uint outSignLen = 0;
                if (!CryptSignHash(hHash,
                        AT_SIGNATURE,
                        IntPtr.Zero,
                        0,
                        null,
                        ref outSignLen))
                {
                    return createErrResultType(JSCAError.Err70103);
                }

                byte[] signBytes = new byte[outSignLen];
                if (!CryptSignHash(hHash,
                    AT_SIGNATURE,
                    IntPtr.Zero,
                    0,
                    signBytes,
                    ref outSignLen))
                {
                    return createErrResultType(JSCAError.Err70103);
                }
                // CryptoAPI returns the signature in little-endian order; reversing it gives the
                // big-endian order that PKCS#1 verifiers such as RSA.VerifyData expect.
                Array.Reverse(signBytes);
                signDataPem = System.Convert.ToBase64String(signBytes);

                resultType.Result = true;
                var dataDict = new Dictionary<string, string>();
                dataDict.Add("inDataBase64", inDataBase64);
                dataDict.Add("signDataPEM", signDataPem);
                dataDict.Add("certBase64", certBase64);
                resultType.addData(dataDict);

                return resultType;
            }, "$_inData", "$_passwd");
            
        }

        /// <summary>
        /// 验证口令
        /// </summary>
        /// <param name="args"></param>
        /// 参数需要包括"passwd",密码，可選参数
        /// 可選参数： 类型("type")：数字,1为上海企业Key
        /// <returns></returns>
        public static ResultType JSCAVerifyPIN(Dictionary<string, object> args)
        {

          
            // Only the log copy has the password replaced with asterisks; args itself is left
            // unchanged.
            string argsJsonString = JSON.encode(args);

            if (args.ContainsKey("passwd"))
            {
                var logArgs = new Dictionary<string, object>(args);
                logArgs["passwd"] = "******";
                argsJsonString = JSON.encode(logArgs);
            }

            logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "输入参数:args=" + argsJsonString);
            
            ResultType resultType = new ResultType();
            try
            {
                // A non-string passwd makes the cast throw, and the catch turns that into
                // Err60000. A missing or empty passwd never opens the card.
                if (args.ContainsKey("passwd") && !String.IsNullOrEmpty((string)args["passwd"]))
                {
                    
                    int type = 0;
                    if (args.ContainsKey("type") &&
                      Convert.ToInt32(args["type"])==1)
                    {
                        type = 1;
                    }
                    if (!_jsInitEnv(type))
                    {
                        return createErrResultType(JSCAError.Err70101);
                    }
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "江苏CA开卡完成.");

                    string passwd = Convert.ToString(args["passwd"]);
                    ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                    // Non-ASCII characters in the PIN are turned into '?' by ASCIIEncoding.
                    // PP_SIGNATURE_PIN takes a NUL-terminated string.
                    byte[] bytePasswd = asciiEncoding.GetBytes(passwd + "\0");
                    // The PIN is set on hCryptProv, the container handle. A wrong PIN returns
                    // Err70102 and leaves the opened handles stored until the next _jsInitEnv or
                    // _jsClearEnv.
                    if (!CryptSetProvParam(hCryptProv, PP_SIGNATURE_PIN, bytePasswd, 0))
                    {
                        return createErrResultType(JSCAError.Err70102);
                    }
                   
                    
                    // Nothing closes the session here, so the applied PIN stays on hCryptProv for
                    // later calls that pass no passwd.
                    resultType.Result = true;
                    resultType.addData("成功!");
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), 
                        "试图返回:resultType=" + Newtonsoft.Json.JsonConvert.SerializeObject(resultType, Newtonsoft.Json.Formatting.Indented));
                    return resultType;
                }
                else
                {
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数:passwd");
                    resultType.addError(TelraLia.Pub.BaseComponent.component.BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(), 
                        "试图返回:resultType=" + Newtonsoft.Json.JsonConvert.SerializeObject(resultType, Newtonsoft.Json.Formatting.Indented));
                    return resultType;
                }

            }
            catch (Exception ex)
            {
                resultType.Result = false;
                resultType.addError("Cus:发生了内部错误.");
                resultType.addError(TelraLia.Pub.BaseComponent.component.BaseCompErrors.Err60000);

                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + Newtonsoft.Json.JsonConvert.SerializeObject(resultType, Newtonsoft.Json.Formatting.Indented),
                    ex);

                return resultType;
            } 
        }

        /// <summary>
        /// Session handles shared by every entry point and by JSCASecurityTemplate; zero means not
        /// open. _jsGetKeyInContainer sets hCryptProv and hKey, and JSCASignData sets hHash.
        /// </summary>
        public static nint hCryptProv = IntPtr.Zero;
        public static nint hKey = IntPtr.Zero;
        public static nint hHash = IntPtr.Zero;
        // The container-less handle whose container enumeration CRYPT_NEXT continues.
        private static nint hEnumProv = IntPtr.Zero;


        /// <summary>
        /// Maps an error code to a message and appends the thread's last Win32 error in lowercase
        /// hex, for example 5 gives "0x5" and 255 gives "0xff". It must run right after the failing
        /// CryptoAPI call, before another call can overwrite that error. An unknown code gets an
        /// empty message, so only the hex part remains.
        /// </summary>
        public static ResultType createErrResultType(string errCode)
        {
            string errMsg = String.Empty;
            switch (errCode)
            {
                case JSCAError.Err70101:
                    errMsg = "开卡失败";
                    break;
                case JSCAError.Err70102:
                    errMsg = "验证口令失败";
                    break;
                case JSCAError.Err70103:
                    errMsg = "签名失败";
                    break;
                case JSCAError.Err70105:
                    errMsg = "获取签名证书失败";
                    break;
                case JSCAError.Err70107:
                    errMsg = "获取摘要失败";
                    break;
                default:
                    errMsg = "";
                    break;
            }

            errMsg = errMsg + "系统错误码:" + String.Format("0x{0:x}", Marshal.GetLastWin32Error());

            var resultType = new ResultType();
            resultType.Result = false;
            resultType.addError(errMsg);
            resultType.addError(errCode);
            logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                "试图返回:resultType=" + Newtonsoft.Json.JsonConvert.SerializeObject(resultType, Newtonsoft.Json.Formatting.Indented));
            return resultType;
        }

    }
}
