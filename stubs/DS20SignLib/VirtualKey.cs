// Part of the DS20SignLib stand-in: the virtual GARNEZO USB key. Its state lives in
// <program folder>/libs/GARNEZO/vkey and is made on first use: key.ini (Type as DetectKey reports it,
// SN, PIN), the issuing CA (ca.cer, ca.key) and the certificates on the key (certN.cer DER and
// certN.key, the RSA private key as XML). Set Type=-1 in key.ini to pull the key out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace DS20SignLib
{
    internal static class VirtualKey
    {
        private static readonly object sync = new object();

        internal static string Folder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libs", "GARNEZO", "vkey"); }
        }

        internal static Dictionary<string, string> State
        {
            get
            {
                var state = new Dictionary<string, string>();
                lock (sync)
                {
                    Create();
                    foreach (string line in File.ReadAllLines(FilePath("key.ini")))
                    {
                        int eq = line.IndexOf('=');
                        if (eq > 0)
                        {
                            state[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                        }
                    }
                }
                return state;
            }
        }

        internal static int Type
        {
            get { return int.Parse(State["Type"]); }
        }

        internal static int CertCount
        {
            get
            {
                if (Type < 0)
                {
                    return 0;
                }
                int n = 0;
                while (File.Exists(FilePath("cert" + n + ".cer")))
                {
                    n++;
                }
                return n;
            }
        }

        internal static X509Certificate2 LoadCert(int index)
        {
            return new X509Certificate2(File.ReadAllBytes(FilePath("cert" + index + ".cer")));
        }

        internal static X509Certificate2 LoadCa()
        {
            return new X509Certificate2(File.ReadAllBytes(FilePath("ca.cer")));
        }

        internal static bool HasKey(int index)
        {
            return File.Exists(FilePath("cert" + index + ".key"));
        }

        internal static RSACryptoServiceProvider LoadKey(int index)
        {
            var rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(File.ReadAllText(FilePath("cert" + index + ".key")));
            return rsa;
        }

        private static string FilePath(string name)
        {
            return Path.Combine(Folder, name);
        }

        /// <summary>
        /// 首次使用时制作KEY: 序号0是其它机构的自签名证书 (CRL不在 gfapki.com.cn), 序号1是虚拟CA签发的
        /// 商务部证书. key.ini 最后写, 有它即表示KEY已做好.
        /// </summary>
        private static void Create()
        {
            if (File.Exists(FilePath("key.ini")))
            {
                return;
            }
            Directory.CreateDirectory(Folder);
            DateTime from = DateTime.UtcNow.AddDays(-1);

            var caKey = new RSACryptoServiceProvider(2048);
            byte[] caName = Der.Name("2.5.4.6", "CN", "2.5.4.10", "GFA Virtual CA", "2.5.4.3", "GFA Virtual CA");
            Save("ca", Der.Certificate(caName, caName, caKey, caKey, from, from.AddYears(10),
                X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true, null), caKey);

            var otherKey = new RSACryptoServiceProvider(2048);
            byte[] otherName = Der.Name("2.5.4.6", "CN", "2.5.4.10", "其它机构", "2.5.4.3", "其它机构证书");
            Save("cert0", Der.Certificate(otherName, otherName, otherKey, otherKey, from, from.AddYears(2),
                X509KeyUsageFlags.DigitalSignature, false, "http://crl.example.com/other.crl"), otherKey);

            var userKey = new RSACryptoServiceProvider(2048);
            byte[] userName = Der.Name("2.5.4.6", "CN", "2.5.4.8", "北京", "2.5.4.7", "北京",
                "2.5.4.10", "虚拟企业", "2.5.4.11", "虚拟部门", "2.5.4.3", "虚拟UKey用户",
                "1.2.840.113549.1.9.1", "vkey@example.com");
            Save("cert1", Der.Certificate(caName, userName, userKey, caKey, from, from.AddYears(2),
                X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation |
                X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DataEncipherment,
                false, "http://crl.gfapki.com.cn/crl/gfaca.crl"), userKey);

            byte[] sn = new byte[8];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(sn);
            }
            File.WriteAllText(FilePath("key.ini"),
                "Type=0\r\nSN=" + BitConverter.ToString(sn).Replace("-", "") + "\r\nPIN=12345678\r\n");
        }

        private static void Save(string name, byte[] cert, RSACryptoServiceProvider key)
        {
            File.WriteAllBytes(FilePath(name + ".cer"), cert);
            File.WriteAllText(FilePath(name + ".key"), key.ToXmlString(true));
        }
    }
}
