// Part of the DS20SignLib stand-in: the little DER writing and reading the virtual key needs to make
// X.509 certificates (net48 has no CertificateRequest) and to read their names and CRL address.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace DS20SignLib
{
    internal static class Der
    {
        /// <summary>GetCertRDN 的字段号: 0 I, 1 L, 2 O, 3 OU, 4 E, 5 C, 6 S, 7 STREET, 8 T, 9 G, 10 CN, 11 SN, 12 DC</summary>
        private static readonly string[] RdnOids =
        {
            "2.5.4.43", "2.5.4.7", "2.5.4.10", "2.5.4.11", "1.2.840.113549.1.9.1", "2.5.4.6", "2.5.4.8",
            "2.5.4.9", "2.5.4.12", "2.5.4.42", "2.5.4.3", "2.5.4.4", "0.9.2342.19200300.100.1.25"
        };

        internal static byte[] Tlv(int tag, params byte[][] parts)
        {
            byte[] body = parts.SelectMany(p => p).ToArray();
            var head = new List<byte> { (byte)tag };
            if (body.Length < 0x80)
            {
                head.Add((byte)body.Length);
            }
            else
            {
                var len = new List<byte>();
                for (int l = body.Length; l > 0; l >>= 8)
                {
                    len.Insert(0, (byte)l);
                }
                head.Add((byte)(0x80 | len.Count));
                head.AddRange(len);
            }
            return head.Concat(body).ToArray();
        }

        private static byte[] Seq(params byte[][] parts)
        {
            return Tlv(0x30, parts);
        }

        private static byte[] Int(byte[] unsignedBigEndian)
        {
            byte[] v = unsignedBigEndian.SkipWhile(b => b == 0).DefaultIfEmpty((byte)0).ToArray();
            return Tlv(0x02, (v[0] & 0x80) != 0 ? new byte[] { 0 } : new byte[0], v);
        }

        private static byte[] Oid(string oid)
        {
            return CryptoConfig.EncodeOID(oid);
        }

        private static readonly byte[] Null = { 0x05, 0x00 };

        /// <summary>名称: oid 与值交替给出, 每个一个RDN</summary>
        internal static byte[] Name(params string[] oidValues)
        {
            var rdns = new List<byte[]>();
            for (int i = 0; i < oidValues.Length; i += 2)
            {
                string oid = oidValues[i];
                int tag = oid == "2.5.4.6" ? 0x13 : oid.StartsWith("1.2.840") || oid.StartsWith("0.9") ? 0x16 : 0x0C;
                rdns.Add(Tlv(0x31, Seq(Oid(oid), Tlv(tag, Encoding.UTF8.GetBytes(oidValues[i + 1])))));
            }
            return Seq(rdns.ToArray());
        }

        /// <summary>由 issuerKey 签发 (SHA256withRSA) 的 X.509 v3 证书, DER</summary>
        internal static byte[] Certificate(byte[] issuer, byte[] subject, RSA subjectKey, RSA issuerKey,
            DateTime from, DateTime to, X509KeyUsageFlags usage, bool ca, string crlUrl)
        {
            RSAParameters p = subjectKey.ExportParameters(false);
            byte[] spki = Seq(Seq(Oid("1.2.840.113549.1.1.1"), Null), Tlv(0x03, new byte[] { 0 }, Seq(Int(p.Modulus), Int(p.Exponent))));
            var exts = new List<byte[]>();
            if (ca)
            {
                exts.Add(Seq(Oid("2.5.29.19"), Tlv(0x01, new byte[] { 0xFF }), Tlv(0x04, Seq(Tlv(0x01, new byte[] { 0xFF })))));
            }
            exts.Add(Seq(Oid("2.5.29.15"), Tlv(0x01, new byte[] { 0xFF }), Tlv(0x04, new X509KeyUsageExtension(usage, true).RawData)));
            if (crlUrl != null)
            {
                exts.Add(Seq(Oid("2.5.29.31"), Tlv(0x04, Seq(Seq(Tlv(0xA0, Tlv(0xA0, Tlv(0x86, Encoding.ASCII.GetBytes(crlUrl)))))))));
            }
            byte[] serial = new byte[8];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(serial);
            }
            serial[0] = (byte)((serial[0] & 0x7F) | 0x10);
            byte[] algo = Seq(Oid("1.2.840.113549.1.1.11"), Null);
            byte[] tbs = Seq(Tlv(0xA0, Int(new byte[] { 2 })), Int(serial), algo, issuer,
                Seq(Time(from), Time(to)), subject, spki, Tlv(0xA3, Seq(exts.ToArray())));
            byte[] sig = issuerKey.SignData(tbs, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return Seq(tbs, algo, Tlv(0x03, new byte[] { 0 }, sig));
        }

        private static byte[] Time(DateTime utc)
        {
            return Tlv(0x17, Encoding.ASCII.GetBytes(utc.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture) + "Z"));
        }

        /// <summary>读出 [start,end) 中的各个元素: {tag, 元素起点, 内容起点, 内容长度}</summary>
        private static List<int[]> Children(byte[] b, int start, int end)
        {
            var list = new List<int[]>();
            int pos = start;
            while (pos < end)
            {
                int s = pos;
                int tag = b[pos++];
                int len = b[pos++];
                if (len >= 0x80)
                {
                    int n = len & 0x7F;
                    len = 0;
                    while (n-- > 0)
                    {
                        len = (len << 8) | b[pos++];
                    }
                }
                list.Add(new[] { tag, s, pos, len });
                pos += len;
            }
            return list;
        }

        private static List<int[]> Inside(byte[] b, int[] e)
        {
            return Children(b, e[2], e[2] + e[3]);
        }

        private static byte[] Slice(byte[] b, int start, int end)
        {
            return b.Skip(start).Take(end - start).ToArray();
        }

        internal static bool SameBytes(byte[] a, byte[] b)
        {
            return a.SequenceEqual(b);
        }

        /// <summary>名称 (DER) 中某字段的值, 没有则为空</summary>
        internal static string Rdn(byte[] name, int field)
        {
            if (field < 0 || field >= RdnOids.Length)
            {
                return "";
            }
            byte[] oid = Oid(RdnOids[field]);
            foreach (int[] set in Inside(name, Children(name, 0, name.Length)[0]))
            {
                foreach (int[] atv in Inside(name, set))
                {
                    List<int[]> kv = Inside(name, atv);
                    if (Slice(name, kv[0][1], kv[0][2] + kv[0][3]).SequenceEqual(oid))
                    {
                        byte[] value = Slice(name, kv[1][2], kv[1][2] + kv[1][3]);
                        return kv[1][0] == 0x1E ? Encoding.BigEndianUnicode.GetString(value) : Encoding.UTF8.GetString(value);
                    }
                }
            }
            return "";
        }

        /// <summary>CRL发布点扩展中的第一个URL, 没有则为空</summary>
        internal static string CrlUrl(X509Certificate2 cert)
        {
            X509Extension ext = cert.Extensions["2.5.29.31"];
            return ext == null ? "" : FindUri(ext.RawData, 0, ext.RawData.Length) ?? "";
        }

        private static string FindUri(byte[] b, int start, int end)
        {
            foreach (int[] e in Children(b, start, end))
            {
                if (e[0] == 0x86)
                {
                    return Encoding.ASCII.GetString(b, e[2], e[3]);
                }
                string found = (e[0] & 0x20) != 0 ? FindUri(b, e[2], e[2] + e[3]) : null;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>证书的签名能否用 ca 的公钥验证 (SHA256withRSA)</summary>
        internal static bool SignedBy(X509Certificate2 cert, X509Certificate2 ca)
        {
            byte[] raw = cert.RawData;
            List<int[]> parts = Inside(raw, Children(raw, 0, raw.Length)[0]);
            byte[] tbs = Slice(raw, parts[0][1], parts[0][2] + parts[0][3]);
            byte[] sig = Slice(raw, parts[2][2] + 1, parts[2][2] + parts[2][3]);
            var rsa = (RSA)ca.PublicKey.Key;
            return rsa.VerifyData(tbs, sig, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
    }
}
