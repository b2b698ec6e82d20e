// Stand-in for the vendor COM control Ds20Sign.dll (interop types IDS20SignCtl / DS20SignCtlClass):
// the same calls over the virtual USB key in VirtualKey, with real managed crypto.
using System;
using System.IO;
using System.Security.Cryptography;

namespace DS20SignLib
{
    public interface IDS20SignCtl
    {
        int DetectKey(string moduleName);

        string GetFTKeySN();

        Certificates Certificates { get; }

        Certificate VerifyMsg(string p7Msg, int option, string rawMsg);

        Certificate EnvelopedVerifyFile(string p7Msg, string fileFullPath);

        string GenertKey();

        int SymEncryptFile(string inFile, string outFile, string key);

        int SymDecryptFile(string inFile, string outFile, string key);
    }

    public class DS20SignCtlClass : IDS20SignCtl
    {
        /// <summary>-1 没有检测到设备, 0 USBKEY, 1 智能卡, 2 软证书 (虚拟KEY的 key.ini 中 Type)</summary>
        public int DetectKey(string moduleName)
        {
            return VirtualKey.Type;
        }

        /// <summary>只有 USBKEY (Type 0) 才有序列号</summary>
        public string GetFTKeySN()
        {
            return VirtualKey.Type == 0 ? VirtualKey.State["SN"] : "";
        }

        public Certificates Certificates
        {
            get { return new Certificates(); }
        }

        /// <summary>验证 SignMessage 的PKCS7包, 成功返回签名者证书, 失败返回 null</summary>
        public Certificate VerifyMsg(string p7Msg, int option, string rawMsg)
        {
            return Pkcs7.Verify(p7Msg, rawMsg == null ? null : System.Text.Encoding.UTF8.GetBytes(rawMsg));
        }

        /// <summary>验证 EnvelopedSignFile 对文件内容的分离签名</summary>
        public Certificate EnvelopedVerifyFile(string p7Msg, string fileFullPath)
        {
            return Pkcs7.Verify(p7Msg, File.ReadAllBytes(fileFullPath));
        }

        /// <summary>产生256位AES对称密钥, base64</summary>
        public string GenertKey()
        {
            using (var aes = Aes.Create())
            {
                aes.KeySize = 256;
                aes.GenerateKey();
                return Convert.ToBase64String(aes.Key);
            }
        }

        /// <summary>AES-CBC 加密文件, 输出为 IV + 密文; 返回非0表示成功</summary>
        public int SymEncryptFile(string inFile, string outFile, string key)
        {
            return SymCrypt(inFile, outFile, key, true);
        }

        public int SymDecryptFile(string inFile, string outFile, string key)
        {
            return SymCrypt(inFile, outFile, key, false);
        }

        private static int SymCrypt(string inFile, string outFile, string key, bool encrypt)
        {
            byte[] data = File.ReadAllBytes(inFile);
            try
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = Convert.FromBase64String(key);
                    byte[] result;
                    if (encrypt)
                    {
                        aes.GenerateIV();
                        byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
                        result = new byte[aes.IV.Length + cipher.Length];
                        aes.IV.CopyTo(result, 0);
                        cipher.CopyTo(result, aes.IV.Length);
                    }
                    else
                    {
                        byte[] iv = new byte[16];
                        Array.Copy(data, iv, 16);
                        aes.IV = iv;
                        result = aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16);
                    }
                    File.WriteAllBytes(outFile, result);
                    return 1;
                }
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException || ex is ArgumentException)
            {
                // 密钥格式不对、密钥错误或密文损坏
                return 0;
            }
        }
    }
}
