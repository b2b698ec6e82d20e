using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json.Linq;
using TelraLia.Plugin.Cus.Security;
using TelraLia.Tests;
using Xunit;

namespace TelraLia.Plugin.Cus.Security.Tests
{
    /// <summary>
    /// The customs card part through the local component (security_ methods) on the virtual card of
    /// stubs/SPSecureAPI, whose file lies beside the test assembly. One class: the card is shared.
    /// </summary>
    public class CusSecurityTests
    {
        private const string Pin = "88888888";

        /// <summary>
        /// The local component wraps the plug-in's reply in "_args".
        /// </summary>
        private static JToken Sign(object args)
        {
            return LocalComponent.Call("security_SpcSignDataAsPEM", args)["_args"];
        }

        [Fact]
        public void SignDataAsPemWithRightPinVerifiesAgainstCardCertificate()
        {
            var result = Sign(new { inData = "报关单数据123", passwd = Pin });

            Assert.True((bool)result["Result"], result.ToString());
            var sign = Convert.FromBase64String((string)result["Data"][0]);
            Assert.Equal(0u, WSSPSecureAPI.SpcInitEnvEx());
            byte[] cert;
            Assert.Equal(0u, WSSPSecureAPI.SpcGetSignCert(out cert));
            WSSPSecureAPI.SpcClearEnv();
            var rsa = new X509Certificate2(cert).GetRSAPublicKey();
            // The card signs the UTF-8 bytes of inData with SHA-1 and PKCS#1 v1.5 padding.
            Assert.True(rsa.VerifyData(Encoding.UTF8.GetBytes("报关单数据123"), sign, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
        }

        [Fact]
        public void SignDataNoHashSignsTheDigestAsGiven()
        {
            // SpcSignDataNoHash takes a ready SHA-1 digest, so the check below uses VerifyHash,
            // not VerifyData.
            var digest = SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes("pdf"));
            Assert.Equal(0u, WSSPSecureAPI.SpcInitEnvEx());
            try
            {
                Assert.Equal(0u, WSSPSecureAPI.SpcVerifyPIN(Pin));
                string cert;
                byte[] sign;
                Assert.Equal(0u, WSSPSecureAPI.SpcSignDataNoHash(digest, out cert, out sign));
                var rsa = new X509Certificate2(Convert.FromBase64String(cert)).GetRSAPublicKey();
                Assert.True(rsa.VerifyHash(digest, sign, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
            }
            finally
            {
                WSSPSecureAPI.SpcClearEnv();
            }
        }

        [Fact]
        public void WrongPinCountsTriesLeftThenLocksTheCard()
        {
            var cardFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SPSecureAPI.card");
            // Deleting the card file gives a new card with all its tries, whatever earlier tests
            // did.
            File.Delete(cardFile);
            try
            {
                // Five wrong PINs: the first four report 4 down to 1 tries left, and the fifth
                // locks the card.
                for (var left = 4; left > 0; left--)
                {
                    var wrong = Sign(new { inData = "x", passwd = "000000" });
                    Assert.False((bool)wrong["Result"]);
                    Assert.Equal(new[] { "口令错误,还可以尝试" + left + "次", "Err:Custom51550" }, wrong["Error"].ToObject<string[]>());
                }
                Assert.Equal(new[] { "口令被锁死", "Err:Custom51560" }, Sign(new { inData = "x", passwd = "000000" })["Error"].ToObject<string[]>());
                // Once locked, even the right PIN is refused.
                Assert.Equal(new[] { "口令被锁死", "Err:Custom51560" }, Sign(new { inData = "x", passwd = Pin })["Error"].ToObject<string[]>());
            }
            finally
            {
                // the next use makes a new card
                File.Delete(cardFile);
            }
        }

        [Fact]
        public void SigningWithoutPinOnAClosedCardGivesTheCodesMessage()
        {
            // Without passwd the card is never opened, so the card's own message for a closed
            // environment comes back.
            var result = Sign(new { inData = "x" });

            Assert.False((bool)result["Result"]);
            Assert.Equal(new[] { "卡环境未初始化,请先打开卡(SpcInitEnvEx)", "Err:Custom51580" }, result["Error"].ToObject<string[]>());
        }
    }
}
