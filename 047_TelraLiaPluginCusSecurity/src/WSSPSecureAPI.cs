using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TelraLia.Plugin.Cus.Security
{
    /// <summary>
    /// 海关卡(SPSecureAPI)接口的封装. 每个方法返回原生错误码, 0表示成功, 其他值用 SpcGetErrMsg 取消息.
    /// 长度参数输入时为缓冲区长度, 输出时为数据的真实长度.
    /// </summary>
    public class WSSPSecureAPI
    {
        /// <summary>
        /// Each native call gets the buffer capacity as its length and writes back the real data
        /// length.
        /// </summary>
        private const uint CARDID_LEN = 100;
        private const uint CERT_LEN = 8 * 1024;
        private const uint SIGN_LEN = 2048;

        /// <summary>
        /// SPSecureAPI.dll must be on the native search path; otherwise the first call throws
        /// DllNotFoundException.
        /// </summary>
        [DllImport("SPSecureAPI.dll", EntryPoint = "SpcInitEnvEx")]
        private static extern uint _SpcInitEnvEx();

        [DllImport("SPSecureAPI.dll", EntryPoint = "SpcClearEnv")]
        private static extern uint _SpcClearEnv();

        [DllImport("SPSecureAPI.dll", EntryPoint = "SpcVerifyPIN")]
        private static extern uint _SpcVerifyPIN(byte[] szPIN, uint nPINLen);

        [DllImport("SPSecureAPI.dll", EntryPoint = "SpcGetCardID")]
        private static extern uint _SpcGetCardID(byte[] szCardID, ref uint nCardIDLen);

        [DllImport("SPSecureAPI.dll", EntryPoint = "SpcGetSignCert")]
        private static extern uint _SpcGetSignCert(byte[] szCert, ref uint nCertLen);

        [DllImport("SPSecureAPI.dll", EntryPoint = "SpcSignData")]
        private static extern uint _SpcSignData(byte[] szInData, uint nInDataLen, byte[] szSignData, ref uint nSignDataLen);

        [DllImport("SPSecureAPI.dll", EntryPoint = "SpcSignDataNoHash")]
        private static extern uint _SpcSignDataNoHash(byte[] szInData, uint nInDataLen, byte[] szSignData, ref uint nSignDataLen);

        // 返回的字符串归原生库所有, 不释放
        [DllImport("SPSecureAPI.dll", EntryPoint = "SpcGetErrMsg")]
        private static extern IntPtr _SpcGetErrMsg(uint errCode);

        /// <summary>
        /// 初始化环境(开卡)
        /// </summary>
        public static uint SpcInitEnvEx()
        {
            return _SpcInitEnvEx();
        }

        /// <summary>
        /// 清理环境(关卡)
        /// </summary>
        public static uint SpcClearEnv()
        {
            return _SpcClearEnv();
        }

        /// <summary>
        /// 验证持卡人口令, 口令按UTF-8传入, 不带结束符
        /// </summary>
        public static uint SpcVerifyPIN(string pin)
        {
            // A null pin throws here. Callers require it to be non-empty through "$_passwd".
            byte[] pinBytes = Encoding.UTF8.GetBytes(pin);
            return _SpcVerifyPIN(pinBytes, (uint)pinBytes.Length);
        }

        /// <summary>
        /// 获取卡号, 失败时为空串
        /// </summary>
        public static uint SpcGetCardID(out string cardId)
        {
            uint len = CARDID_LEN;
            byte[] buf = new byte[len];
            uint ret = _SpcGetCardID(buf, ref len);
            // Only the returned length is decoded, so the unused buffer bytes are dropped. The
            // length must not exceed CARDID_LEN, or GetString throws.
            cardId = ret == 0 ? Encoding.ASCII.GetString(buf, 0, (int)len) : string.Empty;
            return ret;
        }

        /// <summary>
        /// 获取签名证书(DER), 失败时为null
        /// </summary>
        public static uint SpcGetSignCert(out byte[] cert)
        {
            uint len = CERT_LEN;
            byte[] buf = new byte[len];
            uint ret = _SpcGetSignCert(buf, ref len);
            cert = ret == 0 ? Copy(buf, len) : null;
            return ret;
        }

        /// <summary>
        /// 对数据做摘要并签名(需已验证口令)
        /// </summary>
        public static uint SpcSignData(byte[] data, out byte[] sign)
        {
            uint len = SIGN_LEN;
            byte[] buf = new byte[len];
            uint ret = _SpcSignData(data, (uint)data.Length, buf, ref len);
            sign = ret == 0 ? Copy(buf, len) : null;
            return ret;
        }

        /// <summary>
        /// 对摘要直接签名, 不再做摘要(需已验证口令). cert 为签名证书的Base64(PEM去头尾).
        /// </summary>
        public static uint SpcSignDataNoHash(byte[] data, out string cert, out byte[] sign)
        {
            // cert stays empty unless both the signature and the certificate read succeed.
            cert = string.Empty;
            uint len = SIGN_LEN;
            byte[] buf = new byte[len];
            uint ret = _SpcSignDataNoHash(data, (uint)data.Length, buf, ref len);
            sign = ret == 0 ? Copy(buf, len) : null;
            // After a signature failure the certificate is not read.
            if (ret != 0)
            {
                return ret;
            }
            byte[] certBytes;
            // From here ret reports the certificate read. sign stays set even if this fails.
            ret = SpcGetSignCert(out certBytes);
            if (ret == 0)
            {
                cert = Convert.ToBase64String(certBytes);
            }
            return ret;
        }

        /// <summary>
        /// 获取错误消息字符串
        /// </summary>
        public static string SpcGetErrMsg(uint errCode)
        {
            // The text is decoded with the system ANSI code page. A null pointer gives a null
            // string.
            return Marshal.PtrToStringAnsi(_SpcGetErrMsg(errCode));
        }

        private static byte[] Copy(byte[] buf, uint len)
        {
            // Copying the first len bytes gives an exact-length result. A len larger than buf
            // throws.
            byte[] data = new byte[len];
            Array.Copy(buf, data, len);
            return data;
        }
    }
}
