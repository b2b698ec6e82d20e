using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json.Linq;
using TelraLia.Plugin.JSCA.Security;
using TelraLia.Plugin.JSCA.Security.norlatec.error;
using TelraLia.Tests;
using Xunit;

namespace TelraLia.Plugin.JSCA.Security.Tests
{
    /// <summary>The JSCA jobs through the local component, on the CryptoAPI stand-in's virtual keys (PIN 123456).</summary>
    public class JSCASecurityTests
    {
        private static JToken Call(string method, object args)
        {
            return LocalComponent.Call("jscasecurity_" + method, args)["_args"];
        }

        private static string Errors(JToken reply)
        {
            return string.Join("|", reply["Error"]);
        }

        [Fact]
        public void InitEnv_OpensTheHaiTaiKey()
        {
            var reply = Call("JSCAInitEnv", new { type = 1 });
            Call("JSCAClearEnv", new { });

            Assert.True((bool)reply["Result"], Errors(reply));
            Assert.Equal("成功!", (string)reply["Data"][0]);
        }

        [Fact]
        public void InitEnvALL_ProbesTheIdeaBankKey()
        {
            var reply = Call("JSCAInitEnvALL", new { });

            Assert.True((bool)reply["Result"], Errors(reply));
        }

        [Fact]
        public void ClearEnv_ClosesTheSession()
        {
            Call("JSCAInitEnv", new { });
            var reply = Call("JSCAClearEnv", new { });

            Assert.True((bool)reply["Result"], Errors(reply));
        }

        [Fact]
        public void VerifyPIN_AcceptsThePin()
        {
            var reply = Call("JSCAVerifyPIN", new { passwd = "123456" });
            Call("JSCAClearEnv", new { });

            Assert.True((bool)reply["Result"], Errors(reply));
        }

        [Fact]
        public void SignData_SignsTheBytesItReturnsWithTheKeysCertificate()
        {
            var reply = Call("JSCASignData", new { inData = "报关单 001", passwd = "123456", type = 1 });

            Assert.True((bool)reply["Result"], Errors(reply));
            var data = reply["Data"][0];
            var signed = Convert.FromBase64String((string)data["inDataBase64"]);
            var cert = new X509Certificate2(Convert.FromBase64String((string)data["certBase64"]));
            Assert.Equal(Encoding.GetEncoding("gb2312").GetBytes("报关单 001"), signed);
            Assert.Contains("HaiTai", cert.Subject);
            var rsa = (RSACryptoServiceProvider)cert.PublicKey.Key;
            Assert.True(rsa.VerifyData(signed, "SHA1", Convert.FromBase64String((string)data["signDataPEM"])));
        }

        // The key's first container holds the encryption certificate: the signing container after
        // it signs.
        [Fact]
        public void SignData_SkipsTheEncryptionContainer()
        {
            var enc = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CryptoAPI", "HaiTai Cryptographic Service Provider 20575", "haitai-enc");
            Directory.CreateDirectory(enc);
            JToken reply;
            try
            {
                Process.Start(new ProcessStartInfo("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -subj /CN=HaiTai-encryption -addext keyUsage=keyEncipherment")
                    { WorkingDirectory = enc, UseShellExecute = false }).WaitForExit();
                File.WriteAllText(Path.Combine(enc, "pin.txt"), "123456");
                reply = Call("JSCASignData", new { inData = "x", passwd = "123456", type = 1 });
            }
            finally
            {
                Directory.Delete(enc, true);
            }

            Assert.True((bool)reply["Result"], Errors(reply));
            Assert.Contains("HaiTai test signer", new X509Certificate2(Convert.FromBase64String((string)reply["Data"][0]["certBase64"])).Subject);
        }

        [Fact]
        public void WrongPin_IsErr70102WithTheCardsCode()
        {
            var reply = Call("JSCASignData", new { inData = "x", passwd = "000000" });

            Assert.False((bool)reply["Result"]);
            Assert.Equal(JSCAError.Err70102, (string)reply["Error"][1]);
            Assert.Equal("验证口令失败系统错误码:0x8010006b", (string)reply["Error"][0]);
        }

        [Fact]
        public void UnknownProviderType_IsErr70101()
        {
            var reply = Call("JSCAInitEnv", new { type = "HaiTai" });

            Assert.False((bool)reply["Result"]);
            Assert.Equal(JSCAError.Err70101, (string)reply["Error"][1]);
        }

        [Fact]
        public void NoContainer_IsErr70101WithNoMoreItems()
        {
            var provider = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CryptoAPI", "IdeaBank Secucard Cryptographic Provider V1.0");
            var away = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CryptoAPI", "unplugged");
            Directory.Move(Path.Combine(provider, "ideabank-sign"), away);
            JToken reply;
            try
            {
                reply = Call("JSCAInitEnv", new { });
            }
            finally
            {
                Directory.Move(away, Path.Combine(provider, "ideabank-sign"));
            }

            Assert.False((bool)reply["Result"]);
            Assert.Equal(JSCAError.Err70101, (string)reply["Error"][1]);
            Assert.Equal("开卡失败系统错误码:0x103", (string)reply["Error"][0]);
        }

        [Fact]
        public void MissingArgument_IsErr50000()
        {
            var sign = Call("JSCASignData", new { passwd = "123456" });
            var verify = Call("JSCAVerifyPIN", new { type = 1 });

            Assert.Equal("Err:Base50000", (string)sign["Error"][1]);
            Assert.Equal("Err:Base50000", (string)verify["Error"][1]);
        }

        [Theory]
        [InlineData(JSCAError.Err70101, "开卡失败")]
        [InlineData(JSCAError.Err70102, "验证口令失败")]
        [InlineData(JSCAError.Err70103, "签名失败")]
        [InlineData(JSCAError.Err70105, "获取签名证书失败")]
        [InlineData(JSCAError.Err70107, "获取摘要失败")]
        public void ErrorCodes_MapToTheirTexts(string code, string text)
        {
            var result = JSCASecurtiyAPI.createErrResultType(code);

            Assert.False(result.Result);
            Assert.StartsWith(text + "系统错误码:0x", (string)result.Error[0]);
            Assert.Equal(code, result.Error[1]);
        }
    }
}
