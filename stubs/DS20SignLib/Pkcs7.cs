// Part of the DS20SignLib stand-in: PKCS#7 signing, verifying and enveloping with System.Security.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace DS20SignLib
{
    internal static class Pkcs7
    {
        internal static string Sign(X509Certificate2 keyed, byte[] content, bool detached)
        {
            var cms = new SignedCms(new ContentInfo(content), detached);
            var signer = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, keyed);
            signer.IncludeOption = X509IncludeOption.EndCertOnly;
            signer.DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1");
            cms.ComputeSignature(signer, true);
            return Convert.ToBase64String(cms.Encode());
        }

        /// <summary>验签: 不带原文的包对 content 验, 带原文的包还要求原文与 content 相同 (content 为空时不比).</summary>
        internal static Certificate Verify(string p7, byte[] content)
        {
            try
            {
                byte[] der = Convert.FromBase64String(p7);
                var cms = new SignedCms();
                cms.Decode(der);
                if (cms.ContentInfo.Content.Length == 0)
                {
                    cms = new SignedCms(new ContentInfo(content ?? new byte[0]), true);
                    cms.Decode(der);
                }
                else if (content != null && content.Length > 0 && !cms.ContentInfo.Content.SequenceEqual(content))
                {
                    return null;
                }
                cms.CheckSignature(true);
                return new Certificate(cms.SignerInfos[0].Certificate, -1);
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException || ex is ArgumentException)
            {
                return null;
            }
        }

        internal static byte[] Envelope(X509Certificate2 cert, byte[] content)
        {
            var env = new EnvelopedCms(new ContentInfo(content));
            env.Encrypt(new CmsRecipient(SubjectIdentifierType.IssuerAndSerialNumber, cert));
            return env.Encode();
        }

        internal static byte[] Open(X509Certificate2 keyed, byte[] der)
        {
            var env = new EnvelopedCms();
            env.Decode(der);
            env.Decrypt(new X509Certificate2Collection(keyed));
            return env.ContentInfo.Content;
        }
    }
}
