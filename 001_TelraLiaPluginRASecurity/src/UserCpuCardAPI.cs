using System;
using System.Text;
using System.Runtime.InteropServices;

namespace TelraLia.Plugin.RA.Security
{
    /// <summary>
    /// This class holds static wrappers over the native reader libraries. Each method returns the
    /// native status code, where 0 means success, and converts between .NET strings and
    /// length-prefixed byte buffers.
    /// </summary>
    public class UserCpuCardAPI
    {
        /// <summary>
        /// This slack is added to the input length to size output buffers for signing, encryption
        /// and decryption.
        /// </summary>
        private const UInt32 INIT_LEN = 2048;
        public const string ErrCodeKey = "errCode";
        public const string ErrMessageKey = "errMsg";
        public static readonly System.Text.Encoding utf8Encoding = System.Text.Encoding.UTF8;
        /// <summary>
        /// Card-side identifiers and holder data come back in GB2312, while PEM and base64 text
        /// uses UTF-8. Each wrapper picks its encoding to match what the card returns.
        /// </summary>
        public static readonly System.Text.Encoding gb2312Encoding = System.Text.Encoding.GetEncoding("gb2312");
        public static readonly System.Text.Encoding gbkEncoding = System.Text.Encoding.GetEncoding("gbk");

        //函数列表中，字符串长度，均为参数是输入输出变量，输入时为buff长度，输出是真实string长度
        //如果是输入参数，按照传入字符串长度；如果是输出参数，按照函数执行结果返回长度


        [DllImport("Check903Reader.dll", EntryPoint = "Is903Reader")]
        private static extern Int32 _Is903Reader();

        // <summary>
        // 初始化环境
        // </summary>
        [DllImport("SPSecureAPI.dll", EntryPoint = "SpcInitEnvEx")]
        private static extern uint _SpcInitEnvEx();

        // <summary>
        // 刷新环境
        // </summary>
        [DllImport("SPSecureAPI.dll", EntryPoint = "SpcClearEnv")]
        private static extern uint _SpcClearEnv();

        // <summary>
        // 验证PointSec持卡人PIN
        // </summary>
        [DllImport("SPSecureAPI.dll", EntryPoint = "SpcVerifyPIN")]
        private static extern uint _SpcVerifyPIN(Byte[] szPIN, uint nPINLen);

        // <summary>
        // 获取用户信息
        // </summary>
        [DllImport("SPSecureAPI.dll", EntryPoint = "SpcGetCardUserInfo")]
        private static extern uint _SpcGetCardUserInfo(Byte[] szInfo, ref uint nInfoLen);

        // <summary>
        // 获取错误消息字符串，详细错误编码参见附录C
        // </summary>
        //Ansi - Specifies that the marshaled string should be an ANSI string.
        [DllImport("SPSecureAPI.dll", EntryPoint = "SpcGetErrMsg", CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.AnsiBStr)]
        private static extern String _SpcGetErrMsg(uint errCode);
        //功能：获取接口版本信息
        //参数：无
        //返回值：返回指向地址的指针，需要转换成字符串
        //用法： 可以用于tostring("gb2312")查看SO接口版本信息
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_GetVersion")]
        private static extern IntPtr _RA_GetVersion();

        //功能：获取卡上CAID信息
        //参数：
        //    lReader:int 输入 读卡器句柄，0表示获取插入卡的CAID信息
        //   char szCardID[]:unsigned char 输出 卡片上的CAID信息
        //    int& nCardIDLen:unsigned 输入输出，分别表示缓冲区长度与有效CAID信息长度
        // 返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_GetCardIDFromCard")]
        private static extern uint _RA_GetCardIDFromCard(int lReader, Byte[] szCardID, ref uint nCardIDLen);

        //功能：获取卡文件中存储的证书ID信息
        //参数：
        //    char szCertID[]:unsigned char 输出 卡片上的证书ID信息
        //    int& nCertIDLen:unsigned 输入输出，分别表示缓冲区长度与有效证书ID信息长度
        // 返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_getUserCertID")]
        private static extern uint _RA_getUserCertID(Byte[] szCertID, ref uint nCertIDLen);

        //功能：获取智能密码钥匙密码卡类型
        //参数：
        //    lReader: int 输入 读卡器句柄
        //    pInfo: RA_CARD_INFO* 输出 返回密码卡类型，将结果赋给结构体对象中的nICCType
        //                 定义如下：
        //                                 自主式卡0，社保IC卡1，金融IC卡2，铁路2004 3, 铁路2005 4，交通部5,军队6, 国税7, 其他8, 4432UK加密卡9, 
        //    nICCType:UINT32& 输出 参考上述的类型定义
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_GetICCType")]
        private static extern uint _RA_GetICCType(int lReader, ref uint nICCType);

        //功能：获取支持算法类型
        //参数：
        // lReader:int 输入 读卡器句柄
        // nCryptAlgo: unsigned int* 输出 算法类型
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_GetCryptAlgo")]
        private static extern uint _RA_GetCryptAlgo(int lReader, ref uint nCryptAlgo);

        //功能：初始化读卡器，加载密码卡驱动程序，连接智能密码钥匙
        //参数：
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_InitCpuCard")]
        private static extern uint _RA_InitCpuCard();

        //功能：关闭读卡器，与智能密码钥匙断开连接
        //参数：
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_CloseCpuCard")]
        private static extern uint _RA_CloseCpuCard();


        //功能：格式化Cpu卡
        //参数：
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_FormatCpuCard")]
        private static extern uint _RA_FormatCpuCard();

        //功能：制卡RA制证系统制卡专用
        //        a、首先修改并发布通行证(AdminPIN)
        //        b、生成密码卡持有者密钥对（驻留在密码卡内部片上文件中）
        //        c、提交公钥信息到RA
        //参数：
        //    szClearPin: uint8* 输入 通行证、管理PIN，缺省可以是  88888888
        //    nClearLen: unsigned long 输入 通行证、管理PIN长度
        //    szPubKey: uint8* 输出 生成的密钥对中的公钥，其格式为PEM
        //    nPubKeyLen: unsigned long* 输出 公钥长度，固定为620
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_InitMakeCard")]
        private static extern uint _RA_InitMakeCard(Byte[] szClearPin, UInt32 nClearLen, Byte[] szPubKey, ref uint nPubKeyLen);

        //功能：初始化Cpu卡
        //      用户标识私钥、公钥、证书不在本身端生成。
        //      而是由服务器发至客户端。但公钥，素材等这动态生成的信息在此方法中存储至Cpu卡。
        //参数：
        //    szClearPin: uint8* 输入 通行证、管理PIN，缺省可以是  88888888
        //    nClearLen: unsigned long 输入 通行证、管理PIN长度
        //    szPubKey: uint8* 输出 生成的密钥对中的公钥，其格式为PEM
        //    nPubKeyLen: unsigned long* 输出 公钥长度，固定为620
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_InitCard")]
        private static extern uint _RA_InitCard(Byte[] szClearPin, UInt32 nClearLen, Byte[] szPubKey, ref uint nPubKeyLen);

        //功能：验证通行证、管理PIN，需要通过通行证、管理PIN修改、发布所有证书操作
        //参数：
        //    szClearPin: uint8* 输入 通行证、管理PIN
        //    nClearLen: unsigned long 输入 通行证、管理PIN长度
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_verifyPassWD")]
        private static extern uint _RA_verifyPassWD(Byte[] szPin, UInt32 nPinLen);

        //功能：修改通行证、管理口令，以加密传送的方式传送至密码卡，此处为
        //         明文形式，实际生产中不安全的网络环境可以使用加密方式。
        //参数：
        //    szOldPin: uint8* 输入 原始通行证、管理PIN
        //    nOldPinLen: unsigned long 输入 原始通行证、管理PIN长度
        //    szNewPin: uint8* 输入 新通行证、管理PIN
        //    nNewPinLen: unsigned long 输入 新通行证、管理PIN长度
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_changePasswd")]
        private static extern uint _RA_changePasswd(Byte[] szOldPin, UInt32 nOldPinLen, Byte[] szNewPin, UInt32 nNewPinLen);

        //功能：解除PIN锁定，修改通行证、管理口令，以加密传送的方式传送至密码卡，此处为
        //         明文形式，实际生产中不安全的网络环境可以使用加密方式。
        //参数：
        //    szOldPin: uint8* 输入 解锁PIN
        //    nOldPinLen: unsigned long 输入 原始通行证、管理PIN长度
        //    szNewPin: uint8* 输入 新通行证、管理PIN
        //    nNewPinLen: unsigned long 输入 新通行证、管理PIN长度
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_unlockPasswd")]
        private static extern uint _RA_unlockPasswd(Byte[] szUnlockPin, UInt32 nUnlockPinLen, Byte[] szNewPin, UInt32 nNewPinLen);

        //功能：取服务器的公钥证书
        //参数：
        //    szCertName: char* 输入 RA服务器证书名称
        //    nCertLen: unsigned long* 输入输出 证书长度
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_getServerCert")]
        private static extern uint _RA_getServerCert(string szCertName, ref uint nCertLen);

        //功能：获取持卡人基础信息
        //参数：
        //    szCardUserInfo: uint8* 输出 缓冲区
        //    nCardUserInfoLen: unsigned int* 输入输出，缓冲区长度与4096
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_GetCard2UserInfo")]
        private static extern uint _RA_GetCard2UserInfo(Byte[] szCardUserInfo, ref uint nCardUserInfoLen);

        //功能：获取持卡人证件信息
        //参数：
        //    szItemUserInfo: uint8* 输出 缓冲区
        //    nItemUserInfoLen: unsigned int* 输入输出，缓冲区长度与4096
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_getItemUserInfo")]
        private static extern uint _RA_getItemUserInfo(Byte[] szItemUserInfo, ref uint nItemUserInfoLen);

        //功能：双向身份认证，认证第一步
        //                返回客户端加密随机数,服务器端加密随机数签名,客户端随机数，证书ID。
        //参数：
        //    szServerRand: unsigned char* 输入 服务器随机数（已经去了头尾）
        //    nServerRandLen: unsigned int 输入 服务器随机数长度
        //    szServerRandSign: unsigned char* 输出 服务器随机数签名（已经去了头尾）
        //    nServerRandSignLen: unsigned int* 输入/输出 缓冲区长度与签名长度
        //    szClientRand: unsigned char* 输出 客户端随机数（已经去了头尾）
        //    nClientRandLen: unsigned int* 输入/输出 缓冲区长度与随机数长度
        //    szCertID: unsigned char* 输出 证书ID
        //    nCertIDLen: unsigned int* 输入/输出 缓冲区长度与证书ID长度
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_identifyFirstStep")]
        private static extern uint _RA_identifyFirstStep(Byte[] szServerRand, uint nServerRandLen, Byte[] szServerRandSign, ref uint nServerRandSignLen, Byte[] szClientRand, ref uint nClientRandLen, Byte[] szCertID, ref uint nCertIDLen);

        //功能：数据签名
        //参数：
        //    szInputData: unsigned char* 输入 待签名数据
        //    nInputDataLen: unsigned int 输入 待签名数据长度
        //    szSignData: unsigned char* 输出 签名结果（已经去了头尾）
        //    nSignDataLen: unsigned int* 输入/输出 缓冲区长度/签名结果长度
        //    szCertID: unsigned char* 输出 密码卡信息
        //    nCertIDLen: unsigned int* 输入/输出 缓冲区长度/密码卡信息数据长度
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_DeclareData")]
        private static extern uint _RA_DeclareData(Byte[] szInputData, uint nInputDataLen, Byte[] szSignData, ref uint nSignDataLen, Byte[] szCertID, ref uint nCertIDLen);

        //功能：获取基本密码设备类型
        //参数：
        //    DevTypeID:unsigned int 输出 标识设备存储环境,ESTORE_NONE不支持密钥管理功能
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_GetDevType")]
        private static extern uint _RA_GetDevType(ref uint nDevType);

        //功能：获取设备支持的非对称密码方案标识
        //参数：
        //    DevTypeID:unsigned int 输出 当结果为密码设备的非对称密码方案标识，可以进行文件级加密；当结果为IC卡密码方案标识，可以进行数字签名。
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_GetDevAsymAlgoFlag")]
        private static extern uint _RA_GetDevAsymAlgoFlag(ref UInt64 algoFlag);

        //功能：获取设备支持的对称密码方案标识
        //参数：
        //    DevTypeID:unsigned int 输出 标识设备支持的对称密码方案标识,可以进行文件级加解密
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_GetSymAlgoFlag")]
        private static extern uint _RA_GetSymAlgoFlag(ref uint algoFlag);

        //功能：读取制卡时生成的公钥信息
        //参数：
        //    szPublicKey: uint8* 输出 返回公钥信息（存储在Cpu环境中的公钥）,格式PEM
        //    nPublicKeyLen: unsigned* 输出 公钥信息长度
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_GetPublicKey")]
        private static extern uint _RA_GetPublicKey(Byte[] szPublicKey, ref uint nPublicKeyLen, UInt64 aSymAlgoID);

        //功能：环境密钥重置,环境密钥重置
        //参数：
        //    szPublicKey: uint8* 输出 返回公钥信息（存储在Cpu环境中的公钥）
        //    nPublicKeyLen: unsigned* 输出 公钥信息长度
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_GenKeyPair")]
        private static extern uint _RA_GenKeyPair(Byte[] szPublicKey, ref uint nPublicKeyLen, UInt64 aSymAlgoID);

        //功能：Cpu卡写卡操作，要求已经生成密钥对、颁发且获得了全部证书。
        //参数：
        //    szSignCert: unsigned char* 输入 签名证书内容
        //    szEnvCert: unsigned char* 输入 签名环境证书内容
        //    szCaSignKey: unsigned char* 输入 CA签名证书内容
        //    szCaEnvKey: unsigned char* 输入 签名CA环境证书内容
        //    szKmsKey: unsigned char* 输入 Kms数据保护环境证书内容
        //    szEnvData: unsigned char* 输入 签名环境对称密钥内容
        //    nEnvDataLen: unsigned int 输入 签名环境对称密钥长度
        //    szCardInfo: unsigned char* 输入加密持卡人个人信息（头12位为人脸）
        //    nCardInfoLen: unsigned int 输入加密持卡人个人信息长度
        //    szAdminPin: unsigned char 输入 通行证
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_WriteCpuCard")]
        private static extern uint _RA_WriteCpuCard(Byte[] szSignCert, Byte[] szEnvCert, Byte[] szCaSignKey, Byte[] szCaEnvKey, Byte[] szKmsKey, Byte[] szEnvData, UInt32 nEnvDataLen, Byte[] szCardInfo, UInt32 nCardInfoLen, String szAdminPin, UInt32 nAdminPinLen);

        //功能：Cpu卡写卡操作，要求已经生成密钥对、颁发且获得了全部证书。
        //参数：
        //    szSignCert: unsigned char* 输入 签名证书内容
        //    szEnvCert: unsigned char* 输入 签名环境证书内容
        //    szEnvData: unsigned char* 输入 签名环境对称密钥内容
        //    nEnvDataLen: unsigned int 输入 签名环境对称密钥长度
        //    szAdminPin: unsigned char 输入 通行证
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_WriteCard")]
        private static extern  uint _RA_WriteCard(Byte[] szSignCert, uint nSignCertLen, Byte[] szEnvCert, uint nEnvCertLen, Byte[] szEnvData, uint nEnvDataLen, String szAdminPin, uint nAdminPinLen);

        //funtion: 文件加密，通信加密
        //in szInputData : uint8* 输入 待加密数据
        //in nsInputDataLen : unsigned int 输入 待加密数据长度
        //out szOutData : uint8* 输出 加密结果--压缩后的结构
        // typedef struct {
        //        uint32_t  ulAlgo;           //算法标识
        //        unsigned char * pSymmPwd;  // 会话密钥           
        //        uint32_t  pSymmLen;      // 会话密钥长度       44
        //        unsigned char * pEncodeData; // 数据           
        //        uint32_t  nEncodeLen;    // 数据长度       数据长度
        //        unsigned char * pSignData;   // 签名值 
        //        uint32_t  pSignlen;      // 签名值长度         256
        //        unsigned char * pszCertID;   // ID证书序列号
        //        uint32_t  pszCertIDLen;  // ID证书序列号长度       32
        //}PORTENCRYPT_PKCS7_SignEnvelopeEncodeStruct;
        // 该结构需要使用另外的方法解析。
        //in nOutDataLen : unsigned int 输出 加密结果长度
        //in nOutDataBuflen : unsigned int 输入 缓冲区长度
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_PortEncrypt")]
        private static extern uint _RA_PortEncrypt(Byte[] szInputData, uint nInputDataLen, Byte[] szOutData, ref uint nOutDataLen, ref string CertName);
        
        //Description:功能：通信解密
        //参数：
        //    szEncryptedData: <IN>uint8* szEncryptedData -- unsigned char*,待解密的数据
        //    nEncryptedDataLen: <IN>unsigned int nEncryptedDataLen -- 待解密的数据长度
        //    szOutData: <OUT>uint8* szOutData -- unsigned char,解密后的数据
        //    nOutDataLen: <IN/OUT>unsigned int* nOutDataLen -- 输出数据的缓冲区长度,OUT --输出数据的实际长度[4]
        //返回值：0表示调用成功，非0失败
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_PortDecrypt")]
        private static extern uint _RA_PortDecrypt(Byte[] szEncryptedData, uint nEncryptedDataLen, Byte[] szOutData, ref uint nOutDataLen);

        //功能：获取错误消息字符串，详细错误编码参见附录C
        //Ansi - Specifies that the marshaled string should be an ANSI string.
        // 返回的字符串归原生库所有, 按ANSI字符串读取(Mono不支持AnsiBStr返回值)
        [DllImport("UserCpuCardApi.dll", EntryPoint = "RA_GetErrMsg", CharSet = CharSet.Ansi)]
        private static extern IntPtr _RA_GetErrMsg(uint errCode);

        /// <summary>
        /// 检测pointSec读卡器是否存在
        /// </summary>
        /// <returns></returns>
        public static Int32 Is903Reader()
        {
            // This returns the raw native result with no translation into a message.
            Int32 ret = _Is903Reader();
            return ret;
        }

        /// <summary>
        /// 初始化环境
        /// </summary>
        /// <returns></returns>
        public static UInt32 SpcInitEnvEx()
        {
            // This initialises the SPSecureAPI environment; SpcClearEnv refreshes it.
            UInt32 ret = _SpcInitEnvEx();
            return ret;
        }

        /// <summary>
        /// 刷新环境
        /// </summary>
        /// <returns></returns>
        public static UInt32 SpcClearEnv()
        {
            UInt32 ret = _SpcClearEnv();
            return ret;
        }

        /// <summary>
        /// 验证PointSec持卡人PIN
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns>
        public static UInt32 SpcVerifyPIN(string pin)
        {
            // The PIN is sent as UTF-8 bytes with an explicit length. No terminator is added, so
            // the length alone tells the native side where the PIN ends.
            byte[] pinBytes = utf8Encoding.GetBytes(pin);
            UInt32 pinLen = (UInt32)pinBytes.Length;

            UInt32 ret = _SpcVerifyPIN(pinBytes, pinLen);
            return ret;
        }


        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        public static UInt32 SpcGetCardUserInfo(out string userInfo)
        {
            // The 4 KB buffer goes in as capacity. On success infoLen holds the real byte count,
            // so trailing unused bytes never reach the decoded string.
            UInt32 infoLen = 4 * 1024;
            Byte[] infoBytes = new Byte[infoLen];

            UInt32 ret = _SpcGetCardUserInfo(infoBytes, ref infoLen);
            if (ret == 0)
            {
                // The data is copied to an exact-length array so that GetString decodes only the
                // valid bytes. Decoding the full 4 KB buffer would add trailing zero characters.
                Byte[] infoByteArray = new Byte[infoLen];
                System.Array.Copy(infoBytes, infoByteArray, infoLen);
                // Holder information from the card is decoded as GB2312. On failure the caller
                // gets an empty string and should check the return code instead.
                userInfo = gb2312Encoding.GetString(infoByteArray);
                infoBytes = null;
                infoByteArray = null;
            }
            else
            {
                userInfo = string.Empty;
            }

            return ret;
        }

        /// <summary>
        /// 获取错误消息字符串，详细错误编码参见附录C
        /// </summary>
        /// <param name="errCode"></param>
        /// <returns></returns>
        public static string SpcGetErrMsg(UInt32 errCode)
        {
            // Zero means success and gets a fixed local message, so the native lookup is only
            // called for real error codes.
            if (errCode == 0)
            {
                return "成功!";
            }
            string errMsg = _SpcGetErrMsg(errCode);
            return errMsg;
        }

        /// <summary>
        /// //功能：获取接口版本信息
        //参数：无
        //返回值：返回指向地址的指针，需要转换成字符串
        //用法： 可以用于tostring("gb2312")查看SO接口版本信息
        /// </summary>
        /// <returns></returns>
        public static String RA_GetVersion()
        {
            String ret = Marshal.PtrToStringAnsi(_RA_GetVersion());
            return ret;
        }

        public static UInt32 RA_GetCardIDFromCard(int lReader, out string CardID)
        {
            // A card ID buffer of 100 bytes is offered. On success nCardIDLen becomes the real ID
            // length, and the ID is decoded as GB2312.
            UInt32 nCardIDLen = 100;
            Byte[] szCardID = new Byte[nCardIDLen];

            // Passing 0 as lReader reads the CAID of the inserted card, per the native declaration
            // note.
            UInt32 ret = _RA_GetCardIDFromCard(lReader, szCardID, ref nCardIDLen);
            if (ret == 0)
            {
                Byte[] CardIDArray = new Byte[nCardIDLen];
                System.Array.Copy(szCardID, CardIDArray, nCardIDLen);
                CardID = gb2312Encoding.GetString(CardIDArray);
            }
            else
            {
                CardID = string.Empty;
            }
            return ret;
        }

        /// <summary>
        ///  获取卡文件中存储的证书ID信息
        /// </summary>
        /// <param name="CertNo"></param>
        /// <returns></returns>
        public static UInt32 RA_getUserCertID(out string CertNo)
        {
            // The cert ID gets the same 100-byte in/out buffer treatment as the card ID: the
            // capacity goes in and the real length comes out.
            UInt32 nCertIDLen = 100;
            Byte[] szCertID = new Byte[nCertIDLen];

            UInt32 ret = _RA_getUserCertID(szCertID, ref nCertIDLen);
            if (ret == 0)
            {
                Byte[] CardIDArray = new Byte[nCertIDLen];
                System.Array.Copy(szCertID, CardIDArray, nCertIDLen);
                CertNo = gb2312Encoding.GetString(CardIDArray);
            }
            else
            {
                CertNo = string.Empty;
            }
            return ret;
        }

        /// <summary>
        /// 获取智能密码钥匙密码卡类型
        /// </summary>
        /// <param name="nICCType"></param>
        /// <returns></returns>
        public static UInt32 RA_GetICCType(int lReader, out UInt32 nICCType)
        {
            // The out value is zeroed first because it is passed by ref and so must be definitely
            // assigned in C#. If the native call fails it stays 0.
            nICCType = 0;

            UInt32 ret = _RA_GetICCType(lReader, ref nICCType); ;
            return ret;
        }

        /// <summary>
        /// 获取支持算法类型
        /// </summary>
        /// <param name="nCryptAlgo"></param>
        /// <returns></returns>
        public static UInt32 RA_GetCryptAlgo(int lReader, out UInt32 nCryptAlgo)
        {
            // The value starts at zero so the ref parameter is assigned. It is only meaningful
            // when ret is 0.
            nCryptAlgo = 0;
            UInt32 ret = _RA_GetCryptAlgo(lReader, ref nCryptAlgo); ;
            return ret;
        }

        /// <summary>
        ///功能：初始化读卡器，加载密码卡驱动程序，连接智能密码钥匙
        ///参数：
        ///返回值：0表示调用成功，非0失败
        /// </summary>
        /// <returns></returns>
        public static UInt32 RA_InitCpuCard()
        {
            // This must succeed before card operations; RA_CloseCpuCard releases the connection it
            // opens.
            UInt32 ret = _RA_InitCpuCard();
            return ret;
        }

        /// <summary>
        /// //功能：关闭读卡器，与智能密码钥匙断开连接
        //参数：
        //返回值：0表示调用成功，非0失败
        /// </summary>
        /// <returns></returns>
        public static UInt32 RA_CloseCpuCard()
        {
            UInt32 ret = _RA_CloseCpuCard();
            return ret;
        }


        /// <summary>
        ///功能：格式化Cpu卡
        ///参数：
        ///返回值：0表示调用成功，非0失败
        /// </summary>
        /// <returns></returns>
        public static UInt32 RA_FormatCpuCard()
        {
            // This formats the card through the native library, and the wrapper only passes the
            // status through.
            UInt32 ret = _RA_FormatCpuCard();
            return ret;
        }

        /// <summary>
        /// 制卡RA制证系统制卡专用
        ///        a、首先修改并发布通行证(AdminPIN)
        ///        b、生成密码卡持有者密钥对（驻留在密码卡内部片上文件中）
        ///        c、提交公钥信息到RA
        /// </summary>
        /// <param name="clearPin">通行证、管理PIN，缺省可以是  88888888</param>
        /// <param name="pubKeyByteArray">生成的密钥对中的公钥，其格式为PEM的Byte形式</param>
        /// <param name="pubKey">生成的密钥对中的公钥，其格式为PEM的字符串形式</param>
        /// <returns></returns>
        public static UInt32 RA_InitMakeCard(string clearPin, out Byte[] pubKeyByteArray, out String pubKey)
        {
            // The admin PIN goes in as UTF-8 with its byte length. With all-ASCII digits, an
            // 8-character PIN gives clearLen 8.
            byte[] clearPinBytes = utf8Encoding.GetBytes(clearPin);
            UInt32 clearLen = (UInt32)clearPinBytes.Length;

            // The native call reports the real key length through pubKeyLen. The buffer starts at
            // 1000 bytes to hold the larger of the two sizes given in the trailing note.
            UInt32 pubKeyLen = 1000;    //applet实现是620个字节，标准文档是1000字节
            Byte[] pubKeyBytes = new Byte[pubKeyLen];

            UInt32 ret = _RA_InitMakeCard(clearPinBytes, clearLen, pubKeyBytes, ref pubKeyLen);
            if (ret != 0)
            {
                // On failure both outputs are set to empty values rather than left unassigned, so
                // callers can use them without checking for null.
                pubKeyByteArray = new Byte[0];
                pubKey = string.Empty;
                return ret;
            }

            pubKeyByteArray = new Byte[pubKeyLen];
            System.Array.Copy(pubKeyBytes, pubKeyByteArray, pubKeyLen);
            pubKey = utf8Encoding.GetString(pubKeyByteArray);

            return ret;
        }

        /// <summary>
        /// //功能：初始化Cpu卡
        //      用户标识私钥、公钥、证书不在本身端生成。
        //      而是由服务器发至客户端。但公钥，素材等这动态生成的信息在此方法中存储至Cpu卡。
        /// </summary>
        /// <param name="clearPin">    uint8* 输入 通行证、管理PIN，缺省可以是  88888888</param>
        /// <param name="pubKeyByteArray">输出 生成的密钥对中的公钥，其格式为PEM的Byte形式</param>
        /// <param name="pubKey">输出 生成的密钥对中的公钥，其格式为PEM的字符串形式</param>
        /// <returns></returns>
        public static UInt32 RA_InitCard(string clearPin, out Byte[] pubKeyByteArray, out String pubKey)
        {
            byte[] clearPinBytes = utf8Encoding.GetBytes(clearPin);
            UInt32 clearLen = (UInt32)clearPinBytes.Length;

            // The buffer has the same 1000-byte bound as RA_InitMakeCard. The native call shrinks
            // pubKeyLen to the real PEM length on success.
            UInt32 pubKeyLen = 1000;    //applet实现是620个字节，标准文档是1000字节

            Byte[] pubKeyBytes = new Byte[pubKeyLen];

            UInt32 ret = _RA_InitCard(clearPinBytes, clearLen, pubKeyBytes, ref pubKeyLen);
            if (ret != 0)
            {
                pubKeyByteArray = new Byte[0];
                pubKey = string.Empty;
                return ret;
            }

            pubKeyByteArray = new Byte[pubKeyLen];
            System.Array.Copy(pubKeyBytes, pubKeyByteArray, pubKeyLen);
            pubKey = utf8Encoding.GetString(pubKeyByteArray);

            return ret;
        }

        /// <summary>
        /// //功能：验证通行证、管理PIN，需要通过通行证、管理PIN修改、发布所有证书操作
        //参数：
        //    szClearPin: uint8* 输入 通行证、管理PIN
        //    nClearLen: unsigned long 输入 通行证、管理PIN长度
        //返回值：0表示调用成功，非0失败
        /// </summary>
        /// <param name="pin">通行证、管理PIN</param>
        /// <returns></returns>
        public static UInt32 RA_verifyPassWD(string pin)
        {
            // The length passed is the UTF-8 byte count, not the character count. These are the
            // same only for ASCII PINs.
            Byte[] pinByteArray = utf8Encoding.GetBytes(pin);
            UInt32 pinByteArrayLen = (UInt32)pinByteArray.Length;

            UInt32 ret = _RA_verifyPassWD(pinByteArray, pinByteArrayLen);
            return ret;
        }

        /// <summary>
        /// 修改通行证、管理口令，以加密传送的方式传送至密码卡，此处为明文形式，实际生产中不安全的网络环境可以使用加密方式。
        /// </summary>
        /// <param name="oldPin">原始通行证、管理PIN</param>
        /// <param name="newPin">新通行证、管理PIN</param>
        /// <returns></returns>
        public static UInt32 RA_changePasswd(string oldPin, string newPin)
        {
            // Both PINs are encoded separately and passed with their own byte lengths. The old PIN
            // must be correct for the card to accept the new one.
            Byte[] oldPinByteArray = utf8Encoding.GetBytes(oldPin);
            UInt32 oldPinByteArrayLen = (UInt32)oldPinByteArray.Length;

            Byte[] newPinByteArray = utf8Encoding.GetBytes(newPin);
            UInt32 newPinByteArrayLen = (UInt32)newPinByteArray.Length;

            UInt32 ret = _RA_changePasswd(oldPinByteArray, oldPinByteArrayLen, newPinByteArray, newPinByteArrayLen);
            return ret;
        }

        /// <summary>
        /// 解除PIN锁定，修改通行证、管理口令，以加密传送的方式传送至密码卡，此处为明文形式，实际生产中不安全的网络环境可以使用加密方式。
        /// </summary>
        /// <param name="unlockPin">解锁PIN</param>
        /// <param name="newPin">新通行证、管理PIN</param>
        /// <returns></returns>
        public static UInt32 RA_unlockPasswd(string unlockPin, string newPin)
        {
            // The unlock PIN and the new PIN are passed as independent byte arrays with their own
            // lengths.
            Byte[] unlockPinByteArray = utf8Encoding.GetBytes(unlockPin);
            UInt32 unlockPinByteArrayLen = (UInt32)unlockPinByteArray.Length;

            Byte[] newPinByteArray = utf8Encoding.GetBytes(newPin);
            UInt32 newPinByteArrayLen = (UInt32)newPinByteArray.Length;

            UInt32 ret = _RA_unlockPasswd(unlockPinByteArray, unlockPinByteArrayLen, newPinByteArray, newPinByteArrayLen);
            return ret;
        }

        /// <summary>
        /// 取服务器的公钥证书
        /// </summary>
        /// <param name="CertName"></param>
        /// <param name="serverCertLen"></param>
        /// <returns></returns>
        public static UInt32 RA_getServerCert(string CertName, out UInt32 serverCertLen)
        {
            // Only the certificate length is returned here. The 4 KB value goes in as the capacity
            // and comes back as the real length, which is handed to the caller even when ret is
            // non-zero.
            UInt32 nCertLen = 4 * 1024;

            UInt32 ret = _RA_getServerCert(CertName, ref nCertLen);
            serverCertLen = nCertLen;
            return ret;
        }

        /// <summary>
        /// 获取持卡人基础信息
        /// </summary>
        /// <param name="card2UserInfo"></param>
        /// <returns></returns>
        public static UInt32 RA_GetCard2UserInfo(out string card2UserInfo)
        {
            // The buffer is 4 KB and the valid length is reported back. Decoding uses GB2312, and
            // on failure the result is empty.
            UInt32 nCardUserInfoLen = 4 * 1024;
            Byte[] szCardUserInfo = new Byte[nCardUserInfoLen];

            UInt32 ret = _RA_GetCard2UserInfo(szCardUserInfo, ref nCardUserInfoLen);
            if (ret == 0)
            {
                Byte[] cardUserInfoArray = new Byte[nCardUserInfoLen];
                System.Array.Copy(szCardUserInfo, cardUserInfoArray, nCardUserInfoLen);
                card2UserInfo = gb2312Encoding.GetString(cardUserInfoArray);
                szCardUserInfo = null;
                cardUserInfoArray = null;
            }
            else
            {
                card2UserInfo = string.Empty;
            }

            return ret;
        }

        /// <summary>
        /// 功能：获取持卡人证件信息
        /// </summary>
        /// <param name="itemUserInfo"></param>
        /// <returns></returns>
        public static UInt32 RA_getItemUserInfo(out string itemUserInfo)
        {
            // The rules are the same as RA_GetCard2UserInfo: a 4 KB in/out length, a GB2312
            // decode, and an empty string on failure.
            UInt32 nItemUserInfoLen = 4 * 1024;
            Byte[] szItemUserInfo = new Byte[nItemUserInfoLen];

            UInt32 ret = _RA_getItemUserInfo(szItemUserInfo, ref nItemUserInfoLen);
            if (ret == 0)
            {
                Byte[] itemUserInfoArray = new Byte[nItemUserInfoLen];
                System.Array.Copy(szItemUserInfo, itemUserInfoArray, nItemUserInfoLen);
                itemUserInfo = gb2312Encoding.GetString(itemUserInfoArray);
                szItemUserInfo = null;
                itemUserInfoArray = null;
            }
            else
            {
                itemUserInfo = string.Empty;
            }

            return ret;
        }

        /// <summary>
        /// //功能：双向身份认证，认证第一步
        ///         返回客户端加密随机数,服务器端加密随机数签名,客户端随机数，证书ID。
        /// </summary>
        /// <param name="strInputDecodePEM">输入 服务器随机数（已经去了头尾，base64格式）</param>
        /// <param name="ServerRandSign">输出 服务器随机数签名（已经去了头尾，base64格式	）</param>
        /// <param name="ClientRandPEM">输出 客户端随机数（已经去了头尾，base64解码，PEM格式）</param>
        /// <param name="CardID">输出 证书ID(需要调用GB2312编码转换成字符串)    </param>
        /// <returns></returns>
        public static UInt32 RA_identifyFirstStep(string strInputDecodePEM, out string ServerRandSign, out string ClientRandPEM, out string CardID)
        {
            Byte[] inputBytes = utf8Encoding.GetBytes(strInputDecodePEM);
            UInt32 inputLen = (UInt32)inputBytes.Length;

            // Each buffer length is passed by ref: 441 goes in as capacity, and the real length of
            // each output comes back and drives the copies below.
            UInt32 nServerRandSignLen = 441;//缓冲区长度与签名长度，需要写1024 的base64输出，需要356个字符表示  
            Byte[] szServerRandSign = new Byte[nServerRandSignLen];

            UInt32 nClientRandLen = 441;    //缓冲区长度与随机数长度，base64count(48)=68 
            Byte[] szClientRand = new Byte[nClientRandLen];

            UInt32 nCardIDLen = 100;        //缓冲区长度与证书ID长度	
            Byte[] CardIDByte = new Byte[nCardIDLen];

            // All three length variables are in/out. After success each holds the number of valid
            // bytes in its buffer, not the 441/441/100 capacity.
            UInt32 ret = _RA_identifyFirstStep(inputBytes, inputLen, szServerRandSign, ref nServerRandSignLen, szClientRand, ref nClientRandLen, CardIDByte, ref nCardIDLen);
            if (ret != 0)
            {
                ServerRandSign = string.Empty;
                ClientRandPEM = string.Empty;
                CardID = string.Empty;
                return ret;
            }

            // The signature and client random are base64/PEM text and are decoded as UTF-8. The
            // card ID further down is decoded as GB2312, so the two kinds of output use different
            // encodings.
            Byte[] ServerRandSignByteArray = new Byte[nServerRandSignLen];
            System.Array.Copy(szServerRandSign, ServerRandSignByteArray, nServerRandSignLen);
            ServerRandSign = utf8Encoding.GetString(ServerRandSignByteArray);

            Byte[] ClientRandByteArray = new Byte[nClientRandLen];
            System.Array.Copy(szClientRand, ClientRandByteArray, nClientRandLen);
            ClientRandPEM = utf8Encoding.GetString(ClientRandByteArray);

            Byte[] CardIDArray = new Byte[nCardIDLen];
            System.Array.Copy(CardIDByte, CardIDArray, nCardIDLen);
            CardID = gb2312Encoding.GetString(CardIDArray);

            return ret;
        }

        /// <summary>
        /// 生成签名数据。
        /// </summary>
        /// <param name="inData">待签名数据</param>
        /// <param name="SignDataPEM">输出 签名结果（已经去了头尾，base64解码）PEM格式,GBK</param>
        /// <param name="SignDataByteArray">签名结果（Byte[]）</param>
        /// <param name="CertID">输出 密码卡信息</param>
        /// <returns></returns>
        public static UInt32 RA_DeclareData(string inData, out string SignDataPEM, out Byte[] SignDataByteArray, out string CertID)
        {
            // Input is encoded as GBK here, while RA_DeclareData_u8 encodes it as UTF-8. The
            // signature covers these exact bytes, so the verifier must encode the text the same
            // way.
            Byte[] inputBytes = gbkEncoding.GetBytes(inData);
            UInt32 inputLen = (UInt32)inputBytes.Length;


            // The signature buffer is sized as the input byte length plus INIT_LEN (2048), so a
            // 300-byte input gets a 2348-byte buffer. The native call receives this size as the
            // buffer length and overwrites nSignDataLen with the real signature length, which the
            // copy below relies on.
            UInt32 nSignDataLen = inputLen + INIT_LEN;
            Byte[] szSignData = new Byte[nSignDataLen];

            UInt32 nCertIDLen = 100;
            Byte[] CertIDByte = new Byte[nCertIDLen];

            UInt32 ret = _RA_DeclareData(inputBytes, inputLen, szSignData, ref nSignDataLen, CertIDByte, ref nCertIDLen);
            if (ret != 0)
            {
                SignDataPEM = string.Empty;
                SignDataByteArray = new Byte[0];
                CertID = string.Empty;
                return ret;
            }

            // The card information is decoded as GB2312, while the signature text below follows
            // the GBK input encoding.
            Byte[] CertIDArray = new Byte[nCertIDLen];
            System.Array.Copy(CertIDByte, CertIDArray, nCertIDLen);
            CertID = gb2312Encoding.GetString(CertIDArray);

            SignDataByteArray = new Byte[nSignDataLen];
            System.Array.Copy(szSignData, SignDataByteArray, nSignDataLen);
            // The signature bytes are decoded as GBK to build the text form. The raw bytes are
            // also returned, so callers that need exact bytes should use SignDataByteArray rather
            // than re-encoding the string.
            SignDataPEM = gbkEncoding.GetString(SignDataByteArray);

            return ret;
        }
        /// <summary>
        /// 生成签名数据。
        /// </summary>
        /// <param name="inData">待签名数据</param>
        /// <param name="SignDataPEM">输出 签名结果（已经去了头尾，base64解码）PEM格式,UTF-8</param>
        /// <param name="SignDataByteArray">签名结果（Byte[]）</param>
        /// <param name="CertID">输出 密码卡信息</param>
        /// <returns></returns>
        public static UInt32 RA_DeclareData_u8(string inData, out string SignDataPEM, out Byte[] SignDataByteArray, out string CertID)
        {
            Byte[] inputBytes = utf8Encoding.GetBytes(inData);
            UInt32 inputLen = (UInt32)inputBytes.Length;


            // The sizing here matches RA_DeclareData: UTF-8 input length plus 2048. Only the
            // encoding of the input and of the returned text differs between the two methods.
            UInt32 nSignDataLen = inputLen + INIT_LEN;
            Byte[] szSignData = new Byte[nSignDataLen];

            UInt32 nCertIDLen = 100;
            Byte[] CertIDByte = new Byte[nCertIDLen];

            UInt32 ret = _RA_DeclareData(inputBytes, inputLen, szSignData, ref nSignDataLen, CertIDByte, ref nCertIDLen);
            if (ret != 0)
            {
                SignDataPEM = string.Empty;
                SignDataByteArray = new Byte[0];
                CertID = string.Empty;
                return ret;
            }

            // The cert ID is always GB2312, regardless of the UTF-8 choice used for the data.
            Byte[] CertIDArray = new Byte[nCertIDLen];
            System.Array.Copy(CertIDByte, CertIDArray, nCertIDLen);
            CertID = gb2312Encoding.GetString(CertIDArray);

            SignDataByteArray = new Byte[nSignDataLen];
            System.Array.Copy(szSignData, SignDataByteArray, nSignDataLen);
            // The returned text is decoded as UTF-8, which matches how this variant encoded its
            // input.
            SignDataPEM = utf8Encoding.GetString(SignDataByteArray);

            return ret;
        }


        /// <summary>
        /// 功能：获取基本密码设备类型
        /// </summary>
        /// <param name="nDevType">输出 标识设备存储环境,ESTORE_NONE不支持密钥管理功能</param>
        /// <returns></returns>
        public static UInt32 RA_GetDevType(out UInt32 nDevType)
        {
            // The device type starts at 0 and is only valid when ret is 0.
            nDevType = 0;

            UInt32 ret = _RA_GetDevType(ref nDevType);
            return ret;
        }

        /// <summary>
        /// 功能：获取设备支持的非对称密码方案标识
        /// </summary>
        /// <param name="algoFlag">输出 当结果为密码设备的非对称密码方案标识可以进行文件级加密；当结果为IC卡密码方案标识，可以进行数字签名。</param>
        /// <returns></returns>
        public static UInt32 RA_GetDevAsymAlgoFlag(out ulong algoFlag)
        {
            // The asymmetric flag is a 64-bit value, unlike the 32-bit symmetric flag.
            algoFlag = 0;

            UInt32 ret = _RA_GetDevAsymAlgoFlag(ref algoFlag);
            return ret;
        }

        /// <summary>
        /// 功能：获取设备支持的对称密码方案标识
        /// </summary>
        /// <param name="algoFlag">输出 标识设备支持的对称密码方案标识,可以进行文件级加解密</param>
        /// <returns></returns>
        public static UInt32 RA_GetSymAlgoFlag(out UInt32 algoFlag)
        {
            // The flag is zero-initialised for the ref call and is meaningful only on success.
            algoFlag = 0;

            UInt32 ret = _RA_GetSymAlgoFlag(ref algoFlag);
            return ret;
        }

        /// <summary>
        /// 功能：读取制卡时生成的公钥信息
        /// </summary>
        /// <param name="pubKeyByteArray">输出 公钥信息执行数</param>
        /// <param name="pubKey">输出 公钥信息</param>
        /// <param name="aSymAlgoID">the flag which has been get by RA_GetDevAsymAlgoFlag</param>
        /// <returns></returns>
        public static UInt32 RA_GetPublicKey(out Byte[] pubKeyByteArray, out String pubKey, UInt64 aSymAlgoID)
        {
            // The public key comes back as PEM text within this 1000-byte bound, and nPublicKeyLen
            // is rewritten to the real length before the copy.
            UInt32 nPublicKeyLen = 1000;    //标准文档中生成的PEM密钥，base64解码后是1000字节,这里长度只是个大致长度
            Byte[] szPublicKey = new Byte[nPublicKeyLen];

            UInt32 ret = UserCpuCardAPI._RA_GetPublicKey(szPublicKey, ref nPublicKeyLen, aSymAlgoID);
            if (ret != 0)
            {
                pubKeyByteArray = new Byte[0];
                pubKey = string.Empty;
                return ret;
            }

            pubKeyByteArray = new Byte[nPublicKeyLen];
            System.Array.Copy(szPublicKey, pubKeyByteArray, nPublicKeyLen);
            pubKey = utf8Encoding.GetString(pubKeyByteArray);

            return ret;
        }

        /// <summary>
        /// 功能：环境密钥重置,环境密钥重置
        /// </summary>
        /// <param name="pubKeyByteArray">输出 返回公钥信息（存储在Cpu环境中的公钥）</param>
        /// <param name="pubKey">输出 公钥信息</param>
        /// <param name="aSymAlgoID">the flag which has been get by RA_GetDevAsymAlgoFlag</param>
        /// <returns></returns>
        public static UInt32 RA_GenKeyPair(out Byte[] pubKeyByteArray, out String pubKey, UInt64 aSymAlgoID)
        {
            // The size rule is the same as RA_GetPublicKey: 1000 bytes in, real key length out.
            UInt32 nPublicKeyLen = 1000;    //标准文档中生成的PEM密钥，base64解码后是1000字节,这里长度只是个大致长度
            Byte[] szPublicKey = new Byte[nPublicKeyLen];

            UInt32 ret = UserCpuCardAPI._RA_GenKeyPair(szPublicKey, ref nPublicKeyLen, aSymAlgoID);
            if (ret != 0)
            {
                pubKeyByteArray = new Byte[0];
                pubKey = string.Empty;
                return ret;
            }

            pubKeyByteArray = new Byte[nPublicKeyLen];
            System.Array.Copy(szPublicKey, pubKeyByteArray, nPublicKeyLen);
            pubKey = utf8Encoding.GetString(pubKeyByteArray);

            return ret;
        }

        /// <summary>
        /// 功能：Cpu卡写卡操作，要求已经生成密钥对、颁发且获得了全部证书。
        /// 参数：
        /// </summary>
        /// <param name="SignCertPEM">输入 签名证书内容 PEM格式的base64</param>
        /// <param name="EnvCertPEM">输入 签名环境证书内容 PEM格式的base64</param>
        /// <param name="CASignKeyPEM">输入 CA签名证书内容 PEM格式的base64</param>
        /// <param name="CAEnvKeyPEM">输入 签名CA环境证书内容 PEM格式的base64</param>
        /// <param name="KmsKeyPEM">输入 Kms数据保护环境证书内容 PEM格式的base64</param>
        /// <param name="EnvDataPEM">输入 签名环境对称密钥内容 PEM格式的base64</param>
        /// <param name="CardInfoPEM">输入加密持卡人个人信息（头12位为人脸）PEM格式的base64</param>
        /// <param name="AdminPassWd">输入 原始通行证</param>
        /// <returns></returns>
        public static UInt32 RA_WriteCpuCard(string SignCertPEM, string EnvCertPEM, string CASignKeyPEM, string CAEnvKeyPEM, string KmsKeyPEM,
                                             string EnvDataPEM, string CardInfoPEM, string AdminPassWd)
        {
            // Every PEM argument is encoded as UTF-8. Only the environment data, card info and
            // admin PIN get explicit lengths, so the certificate buffers end with a zero byte
            // instead.
            Byte[] szSignCert = utf8Encoding.GetBytes(SignCertPEM + "\0");
            Byte[] szEnvCert = utf8Encoding.GetBytes(EnvCertPEM + "\0");
            Byte[] szCaSignKey = utf8Encoding.GetBytes(CASignKeyPEM + "\0");
            Byte[] szCaEnvKey = utf8Encoding.GetBytes(CAEnvKeyPEM + "\0");
            Byte[] szKmsKey = utf8Encoding.GetBytes(KmsKeyPEM + "\0");
            Byte[] szEnvData = utf8Encoding.GetBytes(EnvDataPEM);
            UInt32 nEnvDataLen = (UInt32)szEnvData.Length;
            Byte[] szCardInfo = utf8Encoding.GetBytes(CardInfoPEM);
            UInt32 nCardInfoLen = (UInt32)szCardInfo.Length;
            Byte[] pszAdminPin = utf8Encoding.GetBytes(AdminPassWd);
            UInt32 nAdminPinLen = (UInt32)pszAdminPin.Length;

            UInt32 ret = UserCpuCardAPI._RA_WriteCpuCard(szSignCert, szEnvCert, szCaSignKey, szCaEnvKey, szKmsKey,
                                                         szEnvData, nEnvDataLen,
                                                         szCardInfo, nCardInfoLen, AdminPassWd, nAdminPinLen);
            return ret;
        }

        /// <summary>
        /// This is the short form of card writing: the sign certificate, env certificate and env
        /// data, each with its UTF-8 byte length, plus the admin PIN.
        /// </summary>
        public static UInt32 RA_WriteCard(string SignCertPEM, string EnvCertPEM, string EnvDataPEM, string AdminPassWd)
        {
            Byte[] szSignCert = utf8Encoding.GetBytes(SignCertPEM);
            Byte[] szEnvCert = utf8Encoding.GetBytes(EnvCertPEM);
            Byte[] szEnvData = utf8Encoding.GetBytes(EnvDataPEM);
            UInt32 nSignCertLen = (UInt32)szSignCert.Length;
            UInt32 nEnvCertLen = (UInt32)szEnvCert.Length;
            UInt32 nEnvDataLen = (UInt32)szEnvData.Length;
            // The PIN length is the UTF-8 byte count of AdminPassWd, computed separately from the
            // string that is passed.
            UInt32 nAdminPinLen = (UInt32)(utf8Encoding.GetBytes(AdminPassWd)).Length;
            UInt32 ret = UserCpuCardAPI._RA_WriteCard(szSignCert, nSignCertLen, szEnvCert, nEnvCertLen, szEnvData, nEnvDataLen, AdminPassWd, nAdminPinLen);
            return ret;
        }

        /// <summary>
        /// This encrypts GBK-encoded text. certName is passed by ref to the native call and is
        /// cleared to empty when the call fails.
        /// </summary>
        public static UInt32 RA_PortEncrypt(string inData, out Byte[] szOutDataByteArray, out String szOutDataPEM, ref string certName)
        {
            Byte[] inputBytes = gbkEncoding.GetBytes(inData);
            UInt32 nInputDataLen = (UInt32)inputBytes.Length;
            // The output buffer is the GBK input length plus INIT_LEN, so a 100-byte input gets
            // 2148 bytes. On success nOutDataLen is replaced with the real length of the packed
            // result, and only that many bytes are copied out.
            UInt32 nOutDataLen = nInputDataLen + INIT_LEN;
            Byte[] szOutData = new Byte[nOutDataLen];

            UInt32 ret = UserCpuCardAPI._RA_PortEncrypt(inputBytes, nInputDataLen, szOutData, ref nOutDataLen, ref certName);
            if (ret != 0)
            {
                szOutDataByteArray = new Byte[0];
                szOutDataPEM = string.Empty;
                certName = string.Empty;
                return ret;
            }

            // The packed result is returned both as raw bytes and as Base64 text, which keeps
            // every byte for RA_PortDecrypt. Its layout needs separate parsing, as described on
            // the native declaration.
            szOutDataByteArray = new Byte[nOutDataLen];
            System.Array.Copy(szOutData, szOutDataByteArray, nOutDataLen);
            szOutDataPEM = Convert.ToBase64String(szOutDataByteArray);

            return ret;
        }

        //功能：通信解密
        //参数：
        //    szEncryptedData: <IN>uint8* szEncryptedData -- unsigned char*,待解密的数据
        //    nEncryptedDataLen: <IN>unsigned int nEncryptedDataLen -- 待解密的数据长度
        //    szOutData: <OUT>uint8* szOutData -- unsigned char,解密后的数据
        //    nOutDataLen: <IN/OUT>unsigned int* nOutDataLen -- 输出数据的缓冲区长度,OUT --输出数据的实际长度[4]
        //返回值：0表示调用成功，非0失败
        public static UInt32 RA_PortDecrypt(string inData, out Byte[] szOutDataByteArray, out String szOutDataPEM)
        {
            // The encrypted input is the Base64 text that RA_PortEncrypt gives.
            Byte[] inputBytes = Convert.FromBase64String(inData);
            UInt32 nInputDataLen = (UInt32)inputBytes.Length;
            // The buffer follows the same rule as the encrypt path: input bytes plus 2048. On
            // success nOutDataLen comes back as the real length of the decrypted data.
            UInt32 nOutDataLen = nInputDataLen + INIT_LEN;
            Byte[] szOutData = new Byte[nOutDataLen];

            UInt32 ret = UserCpuCardAPI._RA_PortDecrypt(inputBytes, nInputDataLen, szOutData, ref nOutDataLen);
            if (ret != 0)
            {
                szOutDataByteArray = new Byte[0];
                szOutDataPEM = string.Empty;
                return ret;
            }

            szOutDataByteArray = new Byte[nOutDataLen];
            System.Array.Copy(szOutData, szOutDataByteArray, nOutDataLen);
            // The plaintext is decoded as GBK, which mirrors RA_PortEncrypt's input encoding.
            szOutDataPEM = gbkEncoding.GetString(szOutDataByteArray);

            return ret;
        }

        //功能：获取错误消息字符串，详细错误编码参见附录C
        //Ansi - Specifies that the marshaled string should be an ANSI string.
        public static string RA_GetErrMsg(UInt32 errCode)
        {
            // Zero short-circuits to the local success text, and every other code goes to the
            // native message table.
            if (errCode == 0)
            {
                return "成功!";
            }
            string errMsg = Marshal.PtrToStringAnsi(UserCpuCardAPI._RA_GetErrMsg(errCode));
            return errMsg;
        }
    }
}
