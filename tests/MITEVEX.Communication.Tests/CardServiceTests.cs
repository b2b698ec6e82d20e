using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using MITEVEX.Interface;
using TelraLia.Plugin.Cus.Security;
using Xunit;

namespace MITEVEX.Communication.Tests
{
    /// <summary>
    /// ICardService (032) through the communication service (SW.WSS.Local) to the local component's
    /// security_ methods on the virtual card (stubs/SPSecureAPI) beside the tests.
    /// </summary>
    [Collection("client")]
    public class CardServiceTests
    {
        private const string Pin = "88888888";

        /// <summary>
        /// Non-ASCII on purpose: the digest below covers the UTF-8 bytes, so the service must hash
        /// the same encoding.
        /// </summary>
        private const string Text = "报关单数据123";

        private readonly ICardService card;

        public CardServiceTests(ClientFixture client)
        {
            card = client.Container.GetExportedValue<ICardService>("CardService");
        }

        [Fact]
        public void InitVerifyPinAndClear()
        {
            Assert.True((bool)card.SpcInitEnv("DEC")["Result"]);
            var wrong = card.VerifyPIN("DEC", "12345678");
            Assert.False((bool)wrong["Result"]);
            Assert.Contains("口令错误", (string)wrong["Error"][0]);
            Assert.True((bool)card.VerifyPIN("DEC", Pin)["Result"]);
            Assert.True((bool)card.SpcClearEnv("DEC")["Result"]);

            // The card was cleared just above, so signing must fail, with the code at Error[1].
            var closed = card.SpcSignData("DEC", Text);
            Assert.False((bool)closed["Result"]);
            Assert.Equal("Err:Custom51580", (string)closed["Error"][1]);
        }

        [Fact]
        public void SignaturesAndDigestsAgreeWithTheCardCertificate()
        {
            var digest = SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(Text));
            // BitConverter gives upper-case pairs with dashes, e.g. "0A-1B" becomes "0A1B"; the
            // service's hex must match exactly.
            string digestHex = BitConverter.ToString(digest).Replace("-", "");
            Assert.Equal(digestHex, (string)card.SpcSHA1Digest("DEC", Text)["Data"][0]);
            Assert.Equal(Convert.ToBase64String(digest), (string)card.SpcSHA1DigestAsPEM("DEC", Text)["Data"][0]);

            Assert.True((bool)((dynamic)card).Login("DEC", Pin)["Result"]);
            string signHex;
            try
            {
                signHex = (string)card.SpcSignData("DEC", Text)["Data"][0];
                string signPem = (string)card.SpcSignDataAsPEM("DEC", Text)["Data"][0];
                byte[] cert;
                // The certificate comes straight from WSSPSecureAPI, so the verification does not
                // rest on the service's answers.
                Assert.Equal(0u, WSSPSecureAPI.SpcGetSignCert(out cert));
                var rsa = new X509Certificate2(cert).GetRSAPublicKey();
                Assert.True(rsa.VerifyData(Encoding.UTF8.GetBytes(Text), Convert.FromBase64String(signPem), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
                Assert.Equal(signHex, BitConverter.ToString(Convert.FromBase64String(signPem)).Replace("-", ""));

                // RSA with PKCS#1 v1.5 padding is deterministic, so equal signatures show the
                // NoHash calls sign the same digest.
                Assert.Equal(signHex, (string)card.SpcSignDataNoHash("DEC", digestHex)["Data"][0]);
                Assert.Equal(signPem, (string)card.SpcSignDataNoHashAsPEM("DEC", Convert.ToBase64String(digest))["Data"][0]);
                Assert.Equal(signPem, (string)card.SpcSignPemDataAsPEM("DEC", Convert.ToBase64String(Encoding.UTF8.GetBytes(Text)))["Data"][0]);
            }
            finally
            {
                // Cleared even when an assertion fails, so the next test finds the card closed.
                card.SpcClearEnv("DEC");
            }
            // signData opens the card with the PIN itself and closes it again
            Assert.Equal(signHex, (string)((dynamic)card).SignData("DEC", Pin, Text)["Data"][0]);
        }
    }
}
