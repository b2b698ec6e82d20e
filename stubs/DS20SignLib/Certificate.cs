// Stand-in for the DS20SignLib interop type Certificate: one certificate of the virtual USB key (or a
// signer certificate taken from a PKCS#7 package), with real managed crypto on the caller's data.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace DS20SignLib
{
    public class Certificate
    {
        private readonly X509Certificate2 cert;

        /// <summary>在KEY中的序号; 从签名包中取出的证书为 -1 (没有私钥)</summary>
        private readonly int index;

        internal Certificate(X509Certificate2 cert, int index)
        {
            this.cert = cert;
            this.index = index;
        }

        public string CRLUrl
        {
            get { return Der.CrlUrl(cert); }
        }

        public string CommonName
        {
            get { return cert.GetNameInfo(X509NameType.SimpleName, false); }
        }

        public string KeyUsage
        {
            get
            {
                var ext = cert.Extensions["2.5.29.15"];
                if (ext == null)
                {
                    return "";
                }
                var ku = new X509KeyUsageExtension();
                ku.CopyFrom(ext);
                return ku.KeyUsages.ToString();
            }
        }

        public string Subject
        {
            get { return cert.Subject; }
        }

        public string Issuer
        {
            get { return cert.Issuer; }
        }

        public string SerialNumber
        {
            get { return cert.SerialNumber; }
        }

        public DateTime ValidFrom
        {
            get { return cert.NotBefore; }
        }

        public DateTime ValidTo
        {
            get { return cert.NotAfter; }
        }

        /// <summary>0 验证成功, -1 验证失败, -4 USB key没有插入</summary>
        public int CSPCheckUsbKeyPin(string pin)
        {
            if (VirtualKey.Type < 0)
            {
                return -4;
            }
            return VirtualKey.State["PIN"] == pin ? 0 : -1;
        }

        /// <summary>0 不存在, 1 存在</summary>
        public int HasPrivateKey()
        {
            return index >= 0 && VirtualKey.HasKey(index) ? 1 : 0;
        }

        public void View()
        {
            X509Certificate2UI.DisplayCertificate(cert);
        }

        /// <summary>
        /// flag 0: 查有效期、颁发者和签名. 0 有效, 1 已经过期, 2 还没有生效, 3 非法颁发者, 5 签名错误,
        /// -1 验证出错 (其它 flag).
        /// </summary>
        public int VerifyValid(int flag, object exArg)
        {
            if (flag != 0)
            {
                return -1;
            }
            DateTime now = DateTime.Now;
            if (now > cert.NotAfter)
            {
                return 1;
            }
            if (now < cert.NotBefore)
            {
                return 2;
            }
            X509Certificate2 ca = VirtualKey.LoadCa();
            if (!Der.SameBytes(cert.IssuerName.RawData, ca.SubjectName.RawData))
            {
                return 3;
            }
            return Der.SignedBy(cert, ca) ? 0 : 5;
        }

        /// <summary>剩余天数大于 days 返回 0, 否则 (含已过期) 返回 1</summary>
        public int CheckRemainingDaysValid(uint days, DateTime now)
        {
            return (cert.NotAfter - now).TotalDays > days ? 0 : 1;
        }

        public string GetEncodedCert(CERT_ENCODING encoding)
        {
            return Convert.ToBase64String(cert.RawData);
        }

        /// <summary>type 0 主题, 其它为颁发者; field 见 Der.RdnOids</summary>
        public string GetCertRDN(int type, int field)
        {
            return Der.Rdn(type == 0 ? cert.SubjectName.RawData : cert.IssuerName.RawData, field);
        }

        /// <summary>PKCS7签名 (SHA-256, 含证书), option 1 带原文, 0 不带原文; base64</summary>
        public string SignMessage(string msg, int option)
        {
            return Pkcs7.Sign(KeyedCert(), Encoding.UTF8.GetBytes(msg), option == 0);
        }

        /// <summary>对文件内容做不带原文的PKCS7签名; base64</summary>
        public string EnvelopedSignFile(string fileFullPath)
        {
            return Pkcs7.Sign(KeyedCert(), File.ReadAllBytes(fileFullPath), true);
        }

        /// <summary>用证书公钥做成PKCS7数字信封; base64</summary>
        public string DirectCryptPubKey(string msg, int len)
        {
            byte[] data = Encoding.UTF8.GetBytes(msg);
            Array.Resize(ref data, Math.Min(len, data.Length));
            return Convert.ToBase64String(Pkcs7.Envelope(cert, data));
        }

        /// <summary>用私钥打开 DirectCryptPubKey 的数字信封; 失败返回空</summary>
        public string DirectDecryptPriKey(string msg, int len)
        {
            try
            {
                byte[] data = Pkcs7.Open(KeyedCert(), Convert.FromBase64String(msg.Substring(0, Math.Min(len, msg.Length))));
                return Encoding.UTF8.GetString(data);
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException)
            {
                return "";
            }
        }

        /// <summary>文件做成数字信封 (DER); 返回非0表示成功</summary>
        public int CryptFilePubKey(string inFile, string outFile)
        {
            File.WriteAllBytes(outFile, Pkcs7.Envelope(cert, File.ReadAllBytes(inFile)));
            return 1;
        }

        public int DecryptFilePriKey(string inFile, string outFile)
        {
            byte[] data = File.ReadAllBytes(inFile);
            try
            {
                data = Pkcs7.Open(KeyedCert(), data);
            }
            catch (CryptographicException)
            {
                return 0;
            }
            File.WriteAllBytes(outFile, data);
            return 1;
        }

        private X509Certificate2 KeyedCert()
        {
            if (HasPrivateKey() == 0)
            {
                throw new CryptographicException("证书没有私钥");
            }
            return cert.CopyWithPrivateKey(VirtualKey.LoadKey(index));
        }
    }
}
