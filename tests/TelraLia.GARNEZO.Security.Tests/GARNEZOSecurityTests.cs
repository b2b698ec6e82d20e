using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using TelraLia.GARNEZO.Security;
using TelraLia.Tests;
using Xunit;

namespace TelraLia.GARNEZO.Security.Tests
{
    /// <summary>
    /// The GARNEZO key jobs through the local component (garnezo_ methods) on the virtual USB key of
    /// stubs/DS20SignLib, made beside the test assembly on first use. One class: the key is shared.
    /// On the key, certificate 0 fails the CRL filter and certificate 1 (the GFA one) passes it.
    /// </summary>
    public class GARNEZOSecurityTests
    {
        /// <summary>
        /// This file holds the virtual key's state. Tests read it, and one test edits it and puts
        /// it back.
        /// </summary>
        private static readonly string KeyIni =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libs", "GARNEZO", "vkey", "key.ini");

        private static JToken Call(string method, object args = null)
        {
            // Every component method carries the garnezo_ prefix. The reply's "_args" holds
            // Result, Data and Error. With no args, an empty object is sent.
            return LocalComponent.Call("garnezo_" + method, args ?? new { })["_args"];
        }

        private static JToken Ok(string method, object args = null)
        {
            var result = Call(method, args);
            // On failure the whole reply is shown in the assert message.
            Assert.True((bool)result["Result"], result.ToString());
            // Only the first Data element is returned.
            return result["Data"][0];
        }

        private static void Fails(string code, string method, object args)
        {
            var result = Call(method, args);
            Assert.False((bool)result["Result"]);
            // Error holds the message first and the code second, as the PIN test shows.
            Assert.Equal(code, (string)result["Error"][1]);
        }

        private static string TempFile(string text = null)
        {
            string path = Path.Combine(Path.GetTempPath(), "garnezo-" + Guid.NewGuid().ToString("N"));
            if (text != null)
            {
                File.WriteAllText(path, text);
            }
            return path;
        }

        [Fact]
        public void DetectKeyFindsTheUsbKey()
        {
            Assert.Equal("检测到1个UKey!", (string)Ok("DetectKey"));
        }

        [Fact]
        public void KeySerialIsTheKeys()
        {
            Ok("DetectKey");
            // The serial the component reports must match the SN= entry in the key file.
            Assert.Contains("SN=" + (string)Ok("GetFTKeySN"), File.ReadAllText(KeyIni));
        }

        [Fact]
        public void NoKeyInsertedGivesErr40020()
        {
            Ok("DetectKey");
            string state = File.ReadAllText(KeyIni);
            // Type=-1 makes the key look absent. The file is restored in finally so later tests
            // find the key again; tests in one class do not run in parallel.
            File.WriteAllText(KeyIni, state.Replace("Type=0", "Type=-1"));
            try
            {
                Fails("Err:Garnezo40020", "GetEncodedCert", null);
            }
            finally
            {
                File.WriteAllText(KeyIni, state);
            }
        }

        [Fact]
        public void OnlyTheGfaCertificateIsListedAndSelectable()
        {
            var names = (JObject)Ok("ListCertsNames");
            // Only index 1 is listed, because certificate 0 is dropped by the CRL filter.
            Assert.Equal(new[] { "1" }, names.Properties().Select(p => p.Name));
            Assert.StartsWith("虚拟UKey用户-", (string)names["1"]);
            // A certificate that is not listed cannot be selected either.
            Fails("Err:Garnezo40002", "SetSelectedCertIndex", new { index = 0 });
            Assert.Equal("成功!", (string)Ok("SetSelectedCertIndex", new { index = 1 }));
            Assert.Equal("1", (string)Ok("GetSelectedCertIndex"));
        }

        [Fact]
        public void CertificateInfoIsOfTheOneFilteredCertificate()
        {
            // The index is static and may have been changed by another test. It is set here so the
            // result does not depend on test order.
            GFASecurityAPI.Index = -1;
            var info = Ok("GetCertInfo");
            var cert = new X509Certificate2(Convert.FromBase64String((string)Ok("GetEncodedCert")));
            Assert.Equal("虚拟UKey用户", (string)info["CommonName"]);
            Assert.Equal("虚拟企业", (string)info["CERT_O"]);
            Assert.Equal(cert.SerialNumber, (string)info["SerialNumber"]);
            // NotAfter is in local time, and ValidTo must match it to the second in this format.
            Assert.Equal(cert.NotAfter.ToString("yyyy-MM-dd HH:mm:ss"), (string)info["ValidTo"]);
        }

        [Fact]
        public void PinIsChecked()
        {
            Assert.Equal("成功!", (string)Ok("CheckUsbKeyPin", new { passwd = "12345678" }));
            var result = Call("CheckUsbKeyPin", new { passwd = "000000" });
            // A wrong PIN gives three elements: the message, the code and "-1".
            Assert.Equal(new[] { "密码验证失败!", "Err:Garnezo40000", "-1" }, result["Error"].Select(e => (string)e));
            // A missing passwd is a base argument error (50000), not a key error.
            Fails("Err:Base50000", "CheckUsbKeyPin", new { });
        }

        [Fact]
        public void CertificateIsValid()
        {
            Assert.Equal("成功!", (string)Ok("VerifyValid", new { flag = 0 }));
        }

        [Fact]
        public void SignedMessageVerifiesAndAnOtherMessageDoesNot()
        {
            string p7 = (string)Ok("SignMessage", new { message = "报关单数据" });
            Assert.Equal("验签成功!", (string)Ok("VerifyMsg", new { p7message = p7, message = "报关单数据" }));
            // The signature must not verify against a changed message.
            Fails("Err:Garnezo40101", "VerifyMsg", new { p7message = p7, message = "报关单数据2" });
        }

        [Fact]
        public void BatchSignedMessagesVerify()
        {
            // The second message is not valid Base64, and both must still sign and verify.
            var messages = new[] { Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("甲")), "b!" };
            var signed = Ok("BatchSignMessage", new { messages, option = true })["signedData"];
            var verified = Ok("BatchVerifyMsg", new { p7messages = signed, messages })["verifyData"];
            Assert.Equal(new[] { "验签成功!", "验签成功!" }, verified.Select(v => (string)v));
        }

        [Fact]
        public void SignedFileVerifies()
        {
            string inFile = TempFile("file to sign");
            string p7 = (string)Ok("EnvelopedSignFile", new { inFile });
            Assert.Equal("验签成功!", (string)Ok("EnvelopedVerifyFile", new { p7message = p7, inFile }));
        }

        [Fact]
        public void EncryptedDataDecrypts()
        {
            string cipher = (string)Ok("DirectCrypt", new { message = "机密ab" });
            Assert.Equal("机密ab", (string)Ok("DirectDecrypt", new { p7message = cipher }));
        }

        [Fact]
        public void EncryptedFileDecrypts()
        {
            string inFile = TempFile("file content"), enc = TempFile(), dec = TempFile();
            Ok("CryptFile", new { inFile, outFile = enc });
            Ok("DecryptFile", new { inFile = enc, outFile = dec });
            Assert.Equal("file content", File.ReadAllText(dec));
        }

        [Fact]
        public void SymmetricKeyEncryptsAndDecryptsFile()
        {
            string key = (string)Ok("GenertKey");
            string inFile = TempFile("sym content"), enc = TempFile(), dec = TempFile();
            Ok("SymEncryptFile", new { inFile, outFile = enc, key });
            Ok("SymDecryptFile", new { inFile = enc, outFile = dec, key });
            Assert.Equal("sym content", File.ReadAllText(dec));
            // A malformed key must be refused with 40122, not decrypt to garbage.
            Fails("Err:Garnezo40122", "SymDecryptFile", new { inFile = enc, outFile = dec, key = "not-a-key" });
        }
    }
}
