using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using TelraLia.Plugin.Cus.Security;
using TelraLia.Tests;
using Xunit;

namespace TelraLia.Plugin.Cus.Pdf.Tests
{
    /// <summary>
    /// Test files (small PDFs written here) in a folder of their own, calls through the local
    /// component and the check that a PDF carries a signature of the virtual card.
    /// </summary>
    public abstract class PdfFiles : IDisposable
    {
        public const string Pin = "88888888";

        /// <summary>
        /// Each test gets its own instance and so its own folder, which Dispose deletes.
        /// </summary>
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "cuspdf-" + Guid.NewGuid().ToString("N"));

        protected PdfFiles()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        protected static JToken Call(string method, object args)
        {
            return LocalComponent.Call(method, args)["_args"];
        }

        /// <summary>A PDF of one text page (Helvetica, not embedded), an optional blank page and a comment of pad bytes.</summary>
        protected static byte[] MakePdf(string text, int pad = 0, bool blankPage = false)
        {
            // The text goes into the string literal unescaped, so it must not hold unbalanced
            // parentheses or backslashes.
            var content = "BT /F1 24 Tf 72 720 Td (" + text + ") Tj ET";
            var objs = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R" + (blankPage ? " 6 0 R] /Count 2" : "] /Count 1") + " >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream",
            };
            if (blankPage)
            {
                objs.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] >>");
            }
            var sb = new StringBuilder("%PDF-1.4\n");
            // A pad of n adds n + 2 bytes: '%', the x's and '\n'. Every object offset shifts by
            // that amount.
            if (pad > 0)
            {
                sb.Append('%').Append('x', pad).Append('\n');
            }
            var offsets = new List<int>();
            for (var i = 0; i < objs.Count; i++)
            {
                // The offset is taken before the object is written. Char counts equal byte offsets
                // because the output is ASCII.
                offsets.Add(sb.Length);
                sb.Append(i + 1).Append(" 0 obj\n").Append(objs[i]).Append("\nendobj\n");
            }
            var xref = sb.Length;
            // Entry 0 is the head of the free list, so the table and /Size both count objects + 1.
            sb.Append("xref\n0 ").Append(objs.Count + 1).Append("\n0000000000 65535 f \n");
            // Each offset is written as ten digits, so 9 becomes "0000000009". Each entry line is
            // 20 bytes, including " \n".
            offsets.ForEach(o => sb.Append(o.ToString("D10")).Append(" 00000 n \n"));
            sb.Append("trailer\n<< /Size ").Append(objs.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            // Non-ASCII characters in text come out as '?'.
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        protected string WritePdf(string name, byte[] pdf)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllBytes(path, pdf);
            return path;
        }

        private static byte[] Hex(string hex)
        {
            // For an odd-length string, the last character is ignored.
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// Asserts that the PDF ends in a signature block whose certificate is the card's and whose
        /// signature verifies over the SHA-1 of the bytes before it; returns those bytes' length.
        /// </summary>
        protected static int AssertSignedByCard(byte[] pdf)
        {
            Assert.Equal("%PDF-", Encoding.ASCII.GetString(pdf, 0, 5));
            // RightToLeft finds the last signature block in the file. Its ByteRange must be one
            // range starting at 0, with an empty second range.
            var m = Regex.Match(Encoding.ASCII.GetString(pdf), @"/ByteRange \[0 (\d+) 0 0\].*?/Cert <([0-9A-F]+)> /Contents <([0-9A-F]+)>",
                RegexOptions.RightToLeft | RegexOptions.Singleline);
            Assert.True(m.Success, "no signature block");
            var signedLength = int.Parse(m.Groups[1].Value);
            var cert = new X509Certificate2(Hex(m.Groups[2].Value));
            Assert.Equal(CardCertificate().Thumbprint, cert.Thumbprint);
            using (var sha1 = SHA1.Create())
            {
                // The signature is RSA PKCS#1 v1.5 over the SHA-1 of the first signedLength bytes.
                Assert.True(cert.GetRSAPublicKey().VerifyHash(sha1.ComputeHash(pdf, 0, signedLength), Hex(m.Groups[3].Value),
                    HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
            }
            return signedLength;
        }

        private static X509Certificate2 CardCertificate()
        {
            // 0 means success. The environment is cleared in finally even if reading the
            // certificate fails.
            Assert.Equal(0u, WSSPSecureAPI.SpcInitEnvEx());
            try
            {
                byte[] cert;
                Assert.Equal(0u, WSSPSecureAPI.SpcGetSignCert(out cert));
                return new X509Certificate2(cert);
            }
            finally
            {
                WSSPSecureAPI.SpcClearEnv();
            }
        }
    }
}
