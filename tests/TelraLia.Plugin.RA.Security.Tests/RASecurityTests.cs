using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TelraLia.Pub.Config;
using TelraLia.Tests;
using Xunit;

namespace TelraLia.Plugin.RA.Security.Tests
{
    /// <summary>
    /// The RA card plug-in through the local component (rasecurity_ methods) on the virtual card of
    /// stubs/UserCpuCardApi (UserCpuCardApi.card beside the test assembly), both device families (RA,
    /// and APP chosen by oprType). Each test starts with a new card: PIN 88888888, unlock PIN 12345678,
    /// an SM2 key whose signatures openssl checks. One class: the card is shared.
    /// </summary>
    public class RASecurityTests : IDisposable
    {
        /// <summary>
        /// The user PIN of every newly made card file.
        /// </summary>
        private const string Pin = "88888888";

        private static readonly string CardFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserCpuCardApi.card");

        public RASecurityTests()
        {
            // Removing the file makes the next call create a new card. This way no test sees
            // another test's PIN, lock or key.
            File.Delete(CardFile);
        }

        public void Dispose()
        {
            File.Delete(CardFile);
        }

        private static JToken Call(string method, object args = null)
        {
            return LocalComponent.Call("rasecurity_" + method, args ?? new { })["_args"];
        }

        private static JToken Ok(string method, object args = null)
        {
            var result = Call(method, args);
            Assert.True((bool)result["Result"], method + ": " + result);
            return result["Data"];
        }

        private static string[] Error(string method, object args = null)
        {
            var result = Call(method, args);
            Assert.False((bool)result["Result"], method + ": " + result);
            return result["Error"].Take(2).Select(e => (string)e).ToArray();
        }

        /// <summary>A value of the card file (made by a first call).</summary>
        private static string Card(string name)
        {
            // The card file exists only after a first call, so one is made before reading.
            if (!File.Exists(CardFile))
            {
                Call("Is903Reader");
            }
            // Lines have the form name=value. First throws if the name is missing.
            return File.ReadAllLines(CardFile).First(l => l.StartsWith(name + "=")).Substring(name.Length + 1);
        }

        private static void SetCard(string name, string value)
        {
            // Reading first makes sure the file exists before it is rewritten.
            Card(name);
            // Only the named line changes, and the other lines keep their order.
            File.WriteAllLines(CardFile, File.ReadAllLines(CardFile).Select(l => l.StartsWith(name + "=") ? name + "=" + value : l));
        }

        private static string OpenSsl(string args)
        {
            var info = new ProcessStartInfo("openssl", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var p = Process.Start(info))
            {
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        private static bool VerifiesSm2(string publicKeyPem, byte[] data, string signature)
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "pub.pem"), publicKeyPem);
                File.WriteAllBytes(Path.Combine(dir, "data"), data);
                File.WriteAllBytes(Path.Combine(dir, "sig"), Convert.FromBase64String(signature));
                // The SM2 distinguishing ID goes into the signed digest, so it must match the one
                // the card uses. Success is read from "Verified OK" on stdout, not from the exit
                // code.
                return OpenSsl("dgst -sm3 -verify \"" + dir + "/pub.pem\" -sigopt distid:1234567812345678 -signature \"" + dir + "/sig\" \"" + dir + "/data\"").Contains("Verified OK");
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        private static string Certificate(string serialHex)
        {
            // A throwaway self-signed certificate. It only carries the given serial, and its
            // private key is discarded.
            return OpenSsl("req -x509 -newkey ec -pkeyopt ec_paramgen_curve:prime256v1 -nodes -keyout /dev/null -subj /CN=RA -days 1 -set_serial 0x" + serialHex);
        }

        [Fact]
        public void ReaderDetectSaysWhetherTheCardIsInThe903Reader()
        {
            Assert.Equal("1", (string)Ok("Is903Reader")[0]);
            // With inserted=0 in the card file, the virtual card looks absent.
            SetCard("inserted", "0");

            var absent = Call("Is903Reader");
            Assert.False((bool)absent["Result"]);
            // When the card is absent, Result is false yet Data still carries "0".
            Assert.Equal("0", (string)absent["Data"][0]);
            var error = Error("InitCpuCard");
            Assert.StartsWith("连接卡介质失败", error[0]);
            // The hotline comes from config, so the test reads it the same way instead of fixing
            // it.
            Assert.Contains("您可访问(" + ConfigHelper.GetConfig(ConfigItem.AppSetting, "App/CustomerService/HotLine") + ")", error[0]);
            Assert.Equal("Err:RA50040", error[1]);
        }

        [Fact]
        public void CardholderInfoIsReadWithOrWithoutPinFromEitherFamily()
        {
            var withPin = Ok("VerifyPinAndGetCardUserInfo", new { readertype = "1", userpin = Pin });
            var info = (string)withPin[0];
            Assert.Equal(Card("userinfo"), info);
            // The userinfo fields are separated by "||".
            Assert.Equal("张三", info.Split(new[] { "||" }, StringSplitOptions.None)[1]);
            Assert.True((bool)withPin[1]["VerifyPINSuccess"]);

            Assert.Equal(info, (string)Ok("GetCard2UserInfo")[0]);
            Assert.Equal(info, (string)Ok("getItemUserInfo", new { oprType = 2 })[0]);
            // readertype 0 returns the info as XML rather than in the "||" form.
            Assert.Contains("<CardUserInfo>", (string)Ok("VerifyPinAndGetCardUserInfo", new { readertype = "0", userpin = Pin })[0]);
            Assert.Equal(new[] { "口令错误,还可以尝试4次", "Err:Custom51550" }, Error("VerifyPinAndGetCardUserInfo", new { readertype = "0", userpin = "000000" }));
        }

        [Fact]
        public void ClosingTheCardEndsThePinSession()
        {
            Assert.Equal("成功!", (string)Ok("InitCpuCard")[0]);
            Assert.Equal("成功!", (string)Ok("verifyPassWD", new { passwd = Pin })[0]);
            Ok("DeclareData", new { inData = "x" });

            Assert.Equal("成功!", (string)Ok("CloseCpuCard")[0]);
            // Closing the card drops the verified PIN, so the same DeclareData that worked before
            // now fails.
            Assert.Equal(new[] { "未验证口令,不能使用卡上的私钥", "Err:RA51540" }, Error("DeclareData", new { inData = "x" }));
        }

        [Fact]
        public void CardAndCertificateIdsComeFromTheCard()
        {
            Assert.Equal(Card("cardid"), (string)Ok("GetCardIDFromCard", new { lReader = 0 })[0]);
            Assert.Equal(Card("certid"), (string)Ok("GetUserCertID")[0]);
            Assert.Equal(Card("certid"), (string)Ok("AppGetUserCertID")[0]);
            Assert.Equal(new[] { "args中必须要包含必要的非空参数:lReader", "Err:Base50000" }, Error("GetCardIDFromCard"));
        }

        [Fact]
        public void DeviceCapabilitiesAreReported()
        {
            // These are the fixed values the virtual card reports for a new card.
            Assert.Equal("0", (string)Ok("GetGetICCType", new { lReader = 0 })[0]);
            Assert.Equal("0", (string)Ok("GetCryptAlgo", new { lReader = 0 })[0]);
            Assert.Equal("0", (string)Ok("AppGetCryptAlgo")[0]);
            Assert.Equal("1002", (string)Ok("GetDevType", new { oprType = 2 })[0]);
            Assert.Equal("131328", (string)Ok("GetDevAsymAlgoFlag")[0]);
            Assert.Equal("1025", (string)Ok("GetSymAlgoFlag")[0]);
        }

        [Fact]
        public void WrongPinsTellTheTriesLeftThenLockTheCardUntilUnlocked()
        {
            // Both families count against one PIN. After one failure through RA, the APP call
            // reports one try left, under its own code space.
            Assert.Equal(new[] { "口令错误,还可重试2次", "Err:RA52300" }, Error("verifyPassWD", new { passwd = "000000" }));
            Assert.Equal(new[] { "口令错误,还可重试1次", "Err:RA167772196" }, Error("AppverifyPassWD", new { passwd = "000000" }));

            string raCode = null;
            // The third wrong PIN locks the card. With oprType 1, the lock text is fetched from
            // the sub-center URL in config, so this listener answers that one request with the
            // contact text.
            using (var subCenter = new HttpListener())
            {
                var url = ConfigHelper.GetConfig(ConfigItem.AppSetting, "App/CustomerService/SubCenterUrl");
                // HttpListener prefixes take no query string, so everything from '?' on is cut.
                subCenter.Prefixes.Add(url.Substring(0, url.IndexOf('?')));
                subCenter.Start();
                Task.Run(() =>
                {
                    var context = subCenter.GetContext();
                    raCode = context.Request.QueryString["raCode"];
                    var body = Encoding.UTF8.GetBytes("{\"data\":\"北京数据分中心 010-12345678\"}");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });
                Assert.Equal(new[] { "口令被锁死：北京数据分中心 010-12345678", "Err:RA51560" }, Error("verifyPassWD", new { passwd = "000000", oprType = 1 }));
            }
            // The lookup must carry the card's raCode as a query value.
            Assert.Equal("0100", raCode);
            // Once the card is locked, even the right PIN is refused with the lock code.
            Assert.Equal("Err:RA51560", Error("verifyPassWD", new { passwd = Pin })[1]);

            // A wrong unlock PIN changes nothing. The right one sets the new user PIN, which then
            // verifies.
            Assert.Equal(new[] { "解锁口令错误", "Err:RA167772198" }, Error("AppunlockPasswd", new { unlockPWD = "000000", newUserPWD = "11223344" }));
            Assert.Equal("成功!", (string)Ok("unlockPasswd", new { unlockPWD = "12345678", newUserPWD = "11223344" })[0]);
            Ok("verifyPassWD", new { passwd = "11223344" });
        }

        [Fact]
        public void ChangedPinReplacesTheOldOne()
        {
            Assert.Equal("成功!", (string)Ok("changePasswd", new { userPWD = Pin, newUserPWD = "24682468" })[0]);

            // The old PIN now fails as an ordinary wrong PIN, not as a lock.
            Assert.Equal("Err:RA52300", Error("verifyPassWD", new { passwd = Pin })[1]);
            Ok("verifyPassWD", new { passwd = "24682468" });
        }

        [Fact]
        public void FormatErasesTheKeyPairAndGenKeyPairMakesANewOne()
        {
            var before = (string)Ok("GetPublicKey")[0];
            Assert.StartsWith("-----BEGIN PUBLIC KEY-----", before);

            Assert.Equal("成功!", (string)Ok("FormatCpuCard")[0]);
            // After a format there is no key pair, so reading the public key fails until
            // GenKeyPair runs.
            Assert.Equal(new[] { "密钥不存在，请重新启动客户端控件后再登录，或联系所属数据分中心重新制卡", "Err:RA167772187" }, Error("GetPublicKey"));
            var made = (string)Ok("GenKeyPair")[0];
            Assert.NotEqual(before, made);
            // oprType 2 reads the same new key through the APP family.
            Assert.Equal(made, (string)Ok("GetPublicKey", new { oprType = 2 })[0]);
        }

        [Fact]
        public void IssuingPublishesThePinAndMakesAKeyPairOfTheAlgorithmAsked()
        {
            // Issuing sets the given PIN and returns the new public key. Without algoFlag, the
            // reported algorithm differs from the one algoFlag 1 gives below.
            Assert.Contains("BEGIN PUBLIC KEY", (string)Ok("InitMakeCard", new { raClearCardPWD = "13572468" })[0]);
            Assert.Equal("1", (string)Ok("GetCryptAlgo", new { lReader = 0 })[0]);
            Ok("verifyPassWD", new { passwd = "13572468" });

            var sm2 = (string)Ok("InitMakeCardAll", new { raClearCardPWD = Pin, algoFlag = 1, oprType = 2 })[0];
            Assert.Equal(sm2, (string)Ok("GetPublicKey")[0]);
            Assert.Equal("0", (string)Ok("AppGetCryptAlgo")[0]);
            // AppInitMakeCard changes the reported algorithm back again.
            Ok("AppInitMakeCard", new { ClearPin = Pin });
            Assert.Equal("1", (string)Ok("GetCryptAlgo", new { lReader = 0, oprType = 2 })[0]);
        }

        [Fact]
        public void WrittenSigningCertificateGivesTheCertificateId()
        {
            var written = Ok("WriteCpuCard", new { SignCertPEM = Certificate("1A2B3C4D"), EnvCertPEM = "", CAEnvKeyPEM = "", CASignKeyPEM = "", KmsKeyPEM = "", EnvDataPEM = "ZW52", CardInfoPEM = "", AdminPassWd = Pin });
            Assert.Equal("成功!", (string)written[0]);
            // The certificate ID is the signing certificate's serial in hex, as passed to openssl.
            Assert.Equal("1A2B3C4D", (string)Ok("GetUserCertID")[0]);
            // WriteCard takes a smaller argument set than WriteCpuCard.
            Ok("WriteCard", new { oprType = 2, SignCertPEM = Certificate("7788"), EnvCertPEM = "", EnvDataPEM = "", AdminPassWd = Pin });
            Assert.Equal("7788", (string)Ok("GetUserCertID", new { oprType = 2 })[0]);

            // A signing certificate that is not PEM fails while decoding.
            Assert.Equal(new[] { "使用如Base64/PEM等算法解码失败.", "Err:RA30100" },
                Error("AppWriteCpuCard", new { SignCertPEM = "no certificate", EnvCertPEM = "", CAEnvKeyPEM = "", CASignKeyPEM = "", KmsKeyPEM = "", EnvDataPEM = "", CardInfoPEM = "", AdminPassWd = Pin }));
            // AdminPassWd is missing here, and the error text lists all four arguments WriteCard
            // requires.
            Assert.Equal(new[] { "args中必须要包含必要的非空参数SignCertPEM、EnvCertPEM、EnvDataPEM、AdminPassWd", "Err:Base50000" },
                Error("WriteCard", new { SignCertPEM = "", EnvCertPEM = "", EnvDataPEM = "" }));
        }

        [Fact]
        public void ServerCertificateLengthIsThatOfTheNamedCertificateOnTheCard()
        {
            // With no certName, the default server certificate is read. Data is its decoded length
            // in bytes, not the certificate itself.
            Assert.Equal(Convert.FromBase64String(Card("servercert.server1s.cer")).Length, (int)Ok("getServerCert")[0]);
            Assert.Equal(new[] { "卡内没有该数据", "Err:RA51630" }, Error("getServerCert", new { certName = "other.cer" }));
        }

        [Fact]
        public void IdentifyFirstStepSignsTheServerRandom()
        {
            // The server random goes in base64 as strInputDecodePEM.
            var serverRand = Encoding.ASCII.GetBytes("server random 0123456789");
            var data = Ok("identifyFirstStep", new { strInputDecodePEM = Convert.ToBase64String(serverRand), passwd = Pin });

            // Data[0] is 48 bytes once decoded from base64.
            Assert.Equal(48, Convert.FromBase64String((string)data[0]).Length);
            // The signature covers the raw bytes of the server random.
            Assert.True(VerifiesSm2((string)Ok("GetPublicKey")[0], serverRand, (string)data[1]));
            Assert.Equal(Card("certid"), (string)data[2]);
        }

        [Fact]
        public void DeclareDataSignsTheGbkBytesWithTheCardKey()
        {
            const string text = "报关单数据123";
            // DeclareData signs the GBK bytes. Verifying against UTF-8 would fail for this Chinese
            // text.
            var gbk = Encoding.GetEncoding("gbk").GetBytes(text);
            var publicKey = (string)Ok("GetPublicKey")[0];

            var data = Ok("DeclareData", new { inData = text, passwd = Pin });
            Assert.True(VerifiesSm2(publicKey, gbk, (string)data[0]));
            Assert.Equal(Card("certid"), (string)data[1]);
            Assert.True(VerifiesSm2(publicKey, gbk, (string)Ok("AppDeclareData", new { inData = text, passwd = Pin })[0]));
        }

        [Fact]
        public void SignDataAllSignsUtf8OnThe903ReaderElseWithTheCustomsCard()
        {
            const string text = "报关单数据123";
            var data = Ok("SignDataAll", new { inData = text, passwd = Pin });
            // Unlike DeclareData, SignDataAll on the 903 reader signs the UTF-8 bytes.
            Assert.True(VerifiesSm2((string)Ok("GetPublicKey")[0], Encoding.UTF8.GetBytes(text), (string)data[0]));

            SetCard("inserted", "0");
            // With the card absent, it takes the other path, which returns a single Data entry.
            Assert.Single(Ok("SignDataAll", new { inData = text, passwd = Pin }));
        }

        [Fact]
        public void ErrorBuildersGiveTheFixedTextsOfTheSpecialCodes()
        {
            // Code 51590 has a fixed text that includes the hotline from config.
            var open = RASecurity.createErrResultType(51590).Error;
            Assert.StartsWith("打开卡介质失败", (string)open[0]);
            Assert.Contains("您可访问(" + ConfigHelper.GetConfig(ConfigItem.AppSetting, "App/CustomerService/HotLine") + ")", (string)open[0]);
            Assert.Equal("Err:RA51590", open[1]);
            // Each builder keeps its own code prefix: APP uses RA, and Spc uses Custom. An unknown
            // code gets a generic text.
            Assert.Equal(new object[] { "密钥不存在，请重新启动客户端控件后再登录，或联系所属数据分中心重新制卡", "Err:RA167772165" }, RASecurity.APP_createErrResultType(167772165).Error);
            Assert.Equal(new object[] { "使用如Base64/PEM等算法解码失败.", "Err:Custom30100" }, RASecurity.Spc_createErrResultType(30100).Error);
            Assert.Equal(new object[] { "未知的错误码:99", "Err:RA99" }, RASecurity.createErrResultType(99).Error);
        }

        [Fact]
        public void LockedPinTextFollowsTheCardTypeOnTheCard()
        {
            var info = Card("userinfo");
            // The card type is the last two characters of userinfo. With "02", the locked-PIN text
            // is the fixed one below.
            SetCard("userinfo", info.Substring(0, info.Length - 2) + "02");

            Assert.Equal(new object[] { "口令被锁死：请联系所属数据分中心解锁", "Err:RA167772197" }, RASecurity.APP_createErrResultType(167772197).Error);
        }
    }
}
