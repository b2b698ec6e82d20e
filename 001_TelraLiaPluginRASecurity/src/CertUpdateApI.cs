/*
 * Wraps the native CertUpdateApi.dll card library in static methods that convert between .NET
 * strings and the byte buffers the library expects. Each public wrapper encodes its string
 * arguments, calls the matching private extern entry point, and returns the library's uint status
 * unchanged. PINs, certificates and keys are encoded as UTF-8, and data to be signed as GBK.
 * Wrappers that read data back preallocate a fixed buffer and pass its capacity by ref, then copy
 * and decode only the length the library reports. On a nonzero status they hand back empty strings
 * and arrays. The class holds no state beyond three shared encoding objects, and APP_GetErrMsg
 * turns any status into text.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;


namespace TelraLia.Plugin.RA.Security
{
    public class CertUpdateApI
    {
        #region 移动证书系统函数声明
        /// <summary>
        /// 移动证书系统函数
        /// </summary>
        public static readonly Encoding utf8Encoding = Encoding.UTF8;
        /// <summary>
        /// GBK is used only by APP_DeclareData, both to encode the data to be signed and to decode
        /// the signature bytes the library returns.
        /// </summary>
        public static readonly Encoding gbkEncoding = Encoding.GetEncoding("gbk");
        /// <summary>
        /// GB2312 decodes the certificate serial numbers from APP_getUserCertID and
        /// APP_DeclareData, and the card-face text from APP_getItemUserInfo.
        /// </summary>
        public static readonly Encoding gb2312Encoding = Encoding.GetEncoding("gb2312");


        /// <summary>
        /// Extra room added to the input length when sizing the signature buffer in
        /// APP_DeclareData, so the buffer grows with the data being signed.
        /// </summary>
        private const uint INIT_LEN = 2048;
        /// <summary>
        /// 初始化cpuKey
        /// </summary>
        /// <returns></returns>
        [DllImport("CertUpdateApi.dll", EntryPoint = "APP_InitCpuCard")]
        private static extern uint _APP_InitCpuCard();

        /// <summary>
        /// 关闭cpuKey
        /// </summary>
        /// <returns></returns>
        [DllImport("CertUpdateApi.dll", EntryPoint = "APP_CloseCpuCard")]
        private static extern uint _APP_CloseCpuCard();


        /// <summary>
        /// 获取cpuKey的算法
        /// </summary>
        /// <param name="nCryptAlgo"></param>
        /// <returns></returns>
        [DllImport("CertUpdateApi.dll", EntryPoint = "APP_GetCryptAlgo")]
        private static extern uint _APP_GetCryptAlgo(ref uint nCryptAlgo);


        /// <summary> 
        /// 验证密码
        /// </summary> 
        /// <param name="szPin">待提交数据卡的8个字母和数字组成的序列</param>
        /// <param name="nPinLen">已验证8个字母和数字组成的序列长度</param>
        /// <returns>返回值</returns>
        [DllImport("CertUpdateApi.dll", EntryPoint = "APP_verifyPassWD")]
        private static extern uint _APP_verifyPassWD(byte[] szPin, uint nPinLen);


        /// <summary> 
        /// 用户口令解锁
        /// </summary> 
        /// <param name="szUnlockPin">解锁用PIN</param>
        /// <param name="nUnlockPinLen">解锁用PIN长度</param>
        /// <param name="szNewPin">新PIN</param>
        /// <param name="nNewPinLen">新PIN长度</param>
        /// <returns>返回值</returns>
        [DllImport("CertUpdateApi.dll", EntryPoint = "APP_unlockPasswd")]
        private static extern uint _APP_unlockPasswd(byte[] szUnlockPin, uint nUnlockPinLen, byte[] szNewPin, uint nNewPinLen);


        /// <summary> 
        /// 获取用户证书序列号
        /// </summary> 
        /// <param name="szCertID"></param>
        /// <param name="nCertIDLen"></param>
        /// <returns>返回值</returns>
        [DllImport("CertUpdateApi.dll", EntryPoint = "APP_getUserCertID")]
        private static extern uint _APP_getUserCertID(byte[] szCertID, ref uint nCertIDLen);


        /// <summary> 
        /// 获取卡面信息
        /// </summary> 
        /// <param name="szItemUserInfo"></param>
        /// <param name="nItemUserInfoLen"></param>
        /// <returns>返回值</returns>
        [DllImport("CertUpdateApi.dll", EntryPoint = "APP_getItemUserInfo")]
        private static extern uint _APP_getItemUserInfo(byte[] szItemUserInfo, ref uint nItemUserInfoLen);


        /// <summary>
        /// 初始化cpuKey做卡申请
        /// </summary>
        /// <param name="szClearPin"></param>
        /// <param name="nClearLen"></param>
        /// <param name="szPubKey"></param>
        /// <param name="nPubKeyLen"></param>
        /// <returns>返回值</returns>
        [DllImport("CertUpdateApi.dll", EntryPoint = "APP_InitMakeCard")]
        private static extern uint _APP_InitMakeCard(byte[] szClearPin, uint nClearLen, byte[] szPubKey, ref uint nPubKeyLen);


        /// <summary> 
        /// 初始化
        /// </summary> 
        /// <param name="szClearPin">清空PIN码</param> 
        /// <param name="nClearLen">清空PIN码长度</param> 
        /// <param name="szPubKey">公钥信息</param> 
        /// <param name="nPubKeyLen">公钥信息长度</param> 
        /// <returns>返回值</returns>
        [DllImport("CertUpdateApi.dll", EntryPoint = "APP_InitCard")]
        private static extern uint _APP_InitCard(byte[] szClearPin, uint nClearLen, byte[] szPubKey, ref uint nPubKeyLen);


        /// <summary> 
        /// 写CpuKey中的数据,用指定PEM格式的证书,密钥及证书列表初始化CPU卡
        /// </summary> 
        /// <param name="szSignCert">待写入CPU卡的用户签名证书，PEM格式</param>
        /// <param name="szEnvCert">待入入CPU卡的用户加密证书，PEM格式</param>
        /// <param name="szCaSignKey">CA系统签名密钥，加密证书中密钥交换证书    PEM格式</param>
        /// <param name="szCaEnvKey">CA系统加密密钥，加密证书中的密钥加密密钥PEM格式</param>
        /// <param name="szKmsKey">KMS系统加密或签名密钥，加密证书中为恢复密钥PEM格式</param>
        /// <param name="szEnvData">采用CA的CA加密密钥加密的证书密钥加密密钥</param>
        /// <param name="nEnvDataLen">已采用CA的CA加密密钥加密的证书密钥加密密钥长度</param>
        /// <param name="szCardInfo">卡面信息UTF-8编码</param>
        /// <param name="nCardInfoLen">卡面信息长度</param>
        /// <param name="szAdminPin">待提交数据卡的8个字母和数字组成的序列, 采用UTF-8编码</param>
        /// <param name="nAdminPinLen">已验证8个字母和数字组成的序列长度</param>
        /// <returns>返回值</returns>
        [DllImport("CertUpdateApi.dll", EntryPoint = "APP_WriteCpuCard")]
        private static extern uint _APP_WriteCpuCard(
            byte[] szSignCert,
            byte[] szEnvCert,
            byte[] szCaSignKey,
            byte[] szCaEnvKey,
            byte[] szKmsKey,
            byte[] szEnvData,
            uint nEnvDataLen,
            byte[] szCardInfo,
            uint nCardInfoLen,
            string szAdminPin,
            uint nAdminPinLen
            );


        /// <summary> 
        /// 获取签名卡的设备类型
        /// </summary> 
        /// <param name="nDevType">设备类型</param>
        /// <returns>返回值</returns>
        [DllImport("CertUpdateApi.dll", EntryPoint = "APP_GetDevType")]
        private static extern uint  _APP_GetDevType(ref uint nDevType);

        /// <summary> 
        /// 获取签名卡支持的非对称加密算法
        /// </summary> 
        /// <param name="algoFlag">非对称算法标志</param>
        /// <returns>返回值</returns>
        [DllImport("CertUpdateApi.dll", EntryPoint = "APP_GetDevAsymAlgoFlag")]
        private static extern uint _APP_GetDevAsymAlgoFlag(ref ulong algoFlag);

        /// <summary> 
        /// 获取签名卡的公钥
        /// </summary> 
        /// <param name="szPublicKey">公钥信息</param>
        /// <param name="nPublicKeyLen">公钥信息长度</param>
        /// <param name="aSymAlgoID">密钥算法标志</param>
        /// <returns>返回值</returns>
        [DllImport("CertUpdateApi.dll", EntryPoint = "APP_GetPublicKey")]
        private static extern uint _APP_GetPublicKey(byte[] szPublicKey, ref uint nPublicKeyLen, ulong aSymAlgoID);


        /// <summary>
        /// 写卡
        /// </summary>
        /// <param name="szSignCert"></param>
        /// <param name="nSignCertLen"></param>
        /// <param name="szEnvCert"></param>
        /// <param name="nEnvCertLen"></param>
        /// <param name="szEnvData"></param>
        /// <param name="nEnvDataLen"></param>
        /// <param name="szAdminPin"></param>
        /// <param name="nAdminPinLen"></param>
        /// <returns>返回值</returns>
        [DllImport("CertUpdateApi.dll", EntryPoint = "APP_WriteCard")]
        private static extern uint _APP_WriteCard(
            byte[] szSignCert,
            uint nSignCertLen,
            byte[] szEnvCert,
            uint nEnvCertLen,
            byte[] szEnvData,
            uint nEnvDataLen,
            string szAdminPin,
            uint nAdminPinLen);


        /// <summary> 
        /// 签名申报数据
        /// </summary> 
        /// <param name="szInputData">待签名数据</param> 
        /// <param name="nInputDataLen">待签名数据长度</param> 
        /// <param name="szSignData">签名数据</param> 
        /// <param name="nSignDataLen">签名数据长度</param> 
        /// <param name="szCertID">证书序列号</param> 
        /// <param name="nCertIDLen">证书序列号长度</param> 
        /// <returns>返回值</returns>
        [DllImport("CertUpdateApi.dll", EntryPoint = "APP_DeclareData")]
        private static extern uint _APP_DeclareData(byte[] szInputData, uint nInputDataLen, byte[] szSignData, ref uint nSignDataLen, byte[] szCertID, ref uint nCertIDLen);

        /// <summary>
        /// The message comes back as a pointer to an ANSI string owned by the library, read with
        /// Marshal.PtrToStringAnsi (Mono does not marshal an AnsiBStr return value).
        /// </summary>
        [DllImport("CertUpdateApi.dll", EntryPoint = "APP_GetErrMsg", CharSet = CharSet.Ansi)]
        private static extern IntPtr _APP_GetErrMsg(uint errCode);

        #endregion



        /// <summary>
        /// Returns the library status as is: 0 means success, and any other code can be turned into
        /// a message with APP_GetErrMsg.
        /// </summary>
        public static uint APP_InitCpuCard()
        {
            uint rc = _APP_InitCpuCard();
            return rc;
        }
        public static uint APP_CloseCpuCard()
        {
            uint rc = _APP_CloseCpuCard();
            return rc;
        }
        public static uint APP_GetCryptAlgo(out uint nCryptAlgo)
        {
            // An out parameter must be assigned before it can be passed by ref, so it starts at 0
            // and the library's value replaces it.
            nCryptAlgo = 0;
            uint rc = _APP_GetCryptAlgo(ref nCryptAlgo);
            return rc;
        }
        public static uint APP_verifyPassWD(string pin)
        {
            // The PIN is sent as UTF-8 bytes with their byte count, not the character count; for
            // example "abc12345" gives 8 bytes. A null pin makes GetBytes throw
            // ArgumentNullException before any native call.
            byte[] byPin = utf8Encoding.GetBytes(pin);
            uint dwPinLen = (uint)byPin.Length;
            uint rc = _APP_verifyPassWD(byPin, dwPinLen);
            return rc;
        }
        public static uint APP_unlockPasswd(string unlockPin, string newPin)
        {
            byte[] byUnlockPin = utf8Encoding.GetBytes(unlockPin);
            byte[] byNewPin = utf8Encoding.GetBytes(newPin);
            // The two PINs go in separate buffers, each paired with its own UTF-8 byte length, so
            // PINs of different lengths are handled independently.
            uint rc = _APP_unlockPasswd(byUnlockPin, (uint)byUnlockPin.Length, byNewPin, (uint)byNewPin.Length);
            return rc;
        }
        public static uint APP_getUserCertID(out string CertNo)
        {
            // The 100 passed in is the buffer capacity. After a successful call, nCertIDLen holds
            // the length the library reports, and only that many bytes are copied, so unused zero
            // bytes at the end of the buffer are not decoded. A reported length above 100 would
            // make Array.Copy throw ArgumentException.
            uint nCertIDLen = 100;
            byte[] szCertIDTmp = new byte[nCertIDLen];
            uint rc = _APP_getUserCertID(szCertIDTmp, ref nCertIDLen);
            if (rc == 0)
            {
                byte[] szCertID = new byte[nCertIDLen];
                Array.Copy(szCertIDTmp, szCertID, nCertIDLen);
                // Serial numbers are decoded as GB2312, not UTF-8 like the PIN and key data.
                CertNo = gb2312Encoding.GetString(szCertID);
            }
            else
            {
                // On failure the out string is empty rather than null, so callers get a usable
                // string whatever the status.
                CertNo = string.Empty;
            }
            return rc;
        }
        public static uint APP_getItemUserInfo(out string itemUserInfo)
        {
            // Same capacity-in, length-out pattern as APP_getUserCertID, with a 4096-byte buffer.
            // The result is trimmed to the reported length before it is decoded as GB2312.
            uint nItemUserInfoLen = 1024 * 4;
            byte[] szItemUserInfoTmp = new byte[nItemUserInfoLen];
            uint rc = _APP_getItemUserInfo(szItemUserInfoTmp, ref nItemUserInfoLen);
            if (rc == 0)
            {
                byte[] szItemUserInfo = new byte[nItemUserInfoLen];
                Array.Copy(szItemUserInfoTmp, szItemUserInfo, nItemUserInfoLen);


                itemUserInfo = gb2312Encoding.GetString(szItemUserInfo);

                szItemUserInfoTmp = null;
                szItemUserInfo = null;
            }
            else
            {
                itemUserInfo = string.Empty;
            }

            return rc;
        }
        /// <summary>
        /// Sends the clear PIN and collects the public key the library writes back. The key is
        /// returned both as its raw bytes and as a UTF-8 string decoded from those same bytes.
        /// </summary>
        public static uint APP_InitMakeCard(string clearPin, out byte[] pubKeyByteArray, out string pubKey)
        {
            byte[] szClearPin = utf8Encoding.GetBytes(clearPin);
            uint nClearLen = (uint)(szClearPin.Length);
            // 2000 is the capacity handed to the library. On success it is replaced by the key's
            // actual length, which sizes pubKeyByteArray.
            uint nPubKeyLen = 2000;
            byte[] szPubKeyTmp = new byte[nPubKeyLen];
            uint rc = _APP_InitMakeCard(szClearPin, nClearLen, szPubKeyTmp, ref nPubKeyLen);
            if (rc == 0)
            {
                pubKeyByteArray = new byte[nPubKeyLen];
                Array.Copy(szPubKeyTmp, pubKeyByteArray, nPubKeyLen);
                pubKey = utf8Encoding.GetString(pubKeyByteArray);
            }
            else
            {
                // A zero-length array rather than null on failure, matching the empty pubKey
                // string.
                pubKeyByteArray = new byte[0];
                pubKey = string.Empty;
            }
            return rc;
        }
        /// <summary>
        /// Marshals exactly like APP_InitMakeCard: clear PIN in, 2000-byte key buffer trimmed to
        /// the reported length. The only difference is that it calls the APP_InitCard entry point.
        /// </summary>
        public static uint APP_InitCard(string clearPin, out byte[] pubKeyByteArray, out string pubKey)
        {
            byte[] szClearPin = utf8Encoding.GetBytes(clearPin);
            uint nClearLen = (uint)(szClearPin.Length);
            uint nPubKeyLen = 2000;
            byte[] szPubKeyTmp = new byte[nPubKeyLen];
            uint rc = _APP_InitCard(szClearPin, nClearLen, szPubKeyTmp, ref nPubKeyLen);
            if (rc == 0)
            {
                pubKeyByteArray = new byte[nPubKeyLen];
                Array.Copy(szPubKeyTmp, pubKeyByteArray, nPubKeyLen);
                pubKey = utf8Encoding.GetString(pubKeyByteArray);
            }
            else
            {
                pubKeyByteArray = new byte[0];
                pubKey = string.Empty;
                
            }
            return rc;
        }
        /// <summary>
        /// Every argument is UTF-8 encoded. Only the envelope data and the card info are given
        /// explicit byte lengths here, matching the parameters the extern declaration takes. A null
        /// argument throws in GetBytes before the native call.
        /// </summary>
        public static uint APP_WriteCpuCard(string SignCertPEM, string EnvCertPEM, string CASignKeyPEM, string CAEnvKeyPEM, string KmsKeyPEM, string EnvDataPEM, string CardInfoPEM, string AdminPassWd)
        {
            byte[] szSignCert = utf8Encoding.GetBytes(SignCertPEM);
            byte[] szEnvCert = utf8Encoding.GetBytes(EnvCertPEM);
            byte[] szCaSignKey = utf8Encoding.GetBytes(CASignKeyPEM);
            byte[] szCaEnvKey = utf8Encoding.GetBytes(CAEnvKeyPEM);
            byte[] szKmsKey = utf8Encoding.GetBytes(KmsKeyPEM);
            byte[] szEnvData = utf8Encoding.GetBytes(EnvDataPEM);
            uint nEnvDataLen = (uint)szEnvData.Length;
            byte[] szCardInfo = utf8Encoding.GetBytes(CardInfoPEM);
            uint nCardInfoLen = (uint)szCardInfo.Length;
            // The admin password goes to the library as a string, marshalled by the P/Invoke
            // default. Its accompanying length is the UTF-8 byte count, computed from a throwaway
            // encoding of the same string.
            uint nAdminPinLen = (uint)(utf8Encoding.GetBytes(AdminPassWd)).Length;
            uint rc = _APP_WriteCpuCard(
                szSignCert, 
                szEnvCert, 
                szCaSignKey, 
                szCaEnvKey, 
                szKmsKey, 
                szEnvData, 
                nEnvDataLen, 
                szCardInfo, 
                nCardInfoLen,
                AdminPassWd,
                nAdminPinLen
                );
            return rc;
        }

        public static uint APP_GetDevType(out uint nDevType)
        {
            // Starts at 0 because an out value must be assigned before being passed by ref; the
            // library's device type then replaces it.
            nDevType = 0;
            uint rc = _APP_GetDevType(ref nDevType);
            return rc;
        }
        public static uint APP_GetDevAsymAlgoFlag(out ulong algoFlag)
        {
            // The algorithm flag is a 64-bit ulong and is zeroed for the same by-ref reason as
            // nDevType.
            algoFlag = 0;
            uint rc = _APP_GetDevAsymAlgoFlag(ref algoFlag);
            return rc;
        }

        /// <summary>
        /// asymAlgo 密钥算法标志
        /// </summary>
        /// <param name="pubKeyByteArray"></param>
        /// <param name="pubKey"></param>
        /// <param name="aSymAlgoID"></param>
        /// <returns></returns>
        public static uint APP_GetPublicKey(out byte[] pubKeyByteArray, out string pubKey, ulong aSymAlgoID)
        {
            // 1000 is the capacity offered to the library; aSymAlgoID is forwarded unchanged. On
            // success the buffer is trimmed to the reported length and that same byte slice is
            // decoded as UTF-8.
            uint nPublicKeyLen = 1000;
            byte[] szPublicKeyTmp = new byte[nPublicKeyLen];
            uint rc = _APP_GetPublicKey(szPublicKeyTmp, ref nPublicKeyLen, aSymAlgoID);
            if (rc == 0)
            {
                pubKeyByteArray = new byte[nPublicKeyLen];
                Array.Copy(szPublicKeyTmp, pubKeyByteArray, nPublicKeyLen);
                pubKey = utf8Encoding.GetString(pubKeyByteArray);
            }
            else
            {
                pubKeyByteArray = new byte[0];
                pubKey = string.Empty;
            }
            return rc;
        }

        /// <summary>
        /// A narrower write than APP_WriteCpuCard: it sends only the signing certificate, the
        /// encryption certificate and the envelope data. Each of these three buffers carries its
        /// own UTF-8 byte length.
        /// </summary>
        public static uint APP_WriteCard(string SignCertPEM, string EnvCertPEM, string EnvDataPEM, string AdminPassWd)
        {
            byte[] szSignCert = utf8Encoding.GetBytes(SignCertPEM);
            byte[] szEnvCert = utf8Encoding.GetBytes(EnvCertPEM);
            byte[] szEnvData = utf8Encoding.GetBytes(EnvDataPEM);
            uint nSignCertLen = (uint)szSignCert.Length;
            uint nEnvCertLen = (uint)szEnvCert.Length;
            uint nEnvDataLen = (uint)szEnvData.Length;
            // The admin password is handled as in APP_WriteCpuCard: passed as a string, with its
            // length taken from its UTF-8 byte count.
            uint nAdminPinLen = (uint)(utf8Encoding.GetBytes(AdminPassWd)).Length;
            uint rc = _APP_WriteCard(
                szSignCert,
                nSignCertLen,
                szEnvCert,
                nEnvCertLen,
                szEnvData,
                nEnvDataLen,
                AdminPassWd,
                nAdminPinLen
                );
            return rc;
        }



        /// <summary>
        /// Signs inData on the card and returns the signature as text and bytes, together with the
        /// serial number of the certificate that signed. The call uses two in/out length pairs, one
        /// for the signature and one for the certificate ID.
        /// </summary>
        public static uint APP_DeclareData(string inData, out string SignDataPEM, out byte[] SignDataByteArray, out string CertID)
        {
            // The input is encoded as GBK, not UTF-8, so the signature covers the GBK bytes of
            // inData, and the signature is later decoded with the same encoding.
            byte[] szinputData = gbkEncoding.GetBytes(inData);
            uint nInputDataLen = (uint)(szinputData.Length);


            // The signature buffer is sized from the input. For example, a 300-byte input gives
            // 300 + 2048 = 2348 bytes of capacity, which the library then overwrites with the
            // actual signature length.
            uint nSignDataLen = nInputDataLen + INIT_LEN;
            byte[] szSignDataTmp = new byte[nSignDataLen];


            // The certificate ID has a fixed 100-byte capacity, the same as in APP_getUserCertID.
            uint nCertIDLen = 100;
            byte[] szCertIDTmp = new byte[nCertIDLen];

            uint rc = _APP_DeclareData(szinputData, nInputDataLen, szSignDataTmp, ref nSignDataLen, szCertIDTmp, ref nCertIDLen);
            // On failure all three outputs are set to empty and the method returns early, so
            // neither buffer is copied or decoded.
            if (rc != 0)
            {
                SignDataPEM = string.Empty;
                SignDataByteArray = new byte[0];
                CertID = string.Empty;
                return rc;
            }
            else
            {
                // The serial number is trimmed to its reported length and decoded as GB2312, as in
                // APP_getUserCertID.
                byte[] szCertID = new byte[nCertIDLen];
                Array.Copy(szCertIDTmp, szCertID, nCertIDLen);
                CertID = gb2312Encoding.GetString(szCertID);

                // The signature is trimmed to its reported length. The raw bytes are kept in
                // SignDataByteArray, and their GBK decoding becomes SignDataPEM.
                SignDataByteArray = new byte[nSignDataLen];
                Array.Copy(szSignDataTmp, SignDataByteArray, nSignDataLen);
                SignDataPEM = gbkEncoding.GetString(SignDataByteArray);


            }


            return rc;
        }

        public static string APP_GetErrMsg(uint errCode)
        {
            // Status 0 is answered locally without calling the library, which is the only case
            // that returns this fixed text.
            if (errCode == 0)
            {
                return "成功!";
            }
            // The native pointer is copied into a managed string. If the library returns
            // IntPtr.Zero, Marshal.PtrToStringAnsi yields null, and that null is what the caller
            // receives.
            string strErr = Marshal.PtrToStringAnsi(_APP_GetErrMsg(errCode));
            return strErr;
        }
    }
}
