using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using TelraLia.Plugin.Cus.Security;
using Xunit;
using static MITEVEX.Import.Tests.ClientFixture;
using static MITEVEX.Import.Tests.Messages;

namespace MITEVEX.Import.Tests
{
    /// <summary>The send job ("Send-&lt;SystemId&gt;", FolderWatcherJob) on files dropped into OutBox.</summary>
    [Collection("client")]
    public class SendJobTests
    {
        private readonly ClientFixture client;

        public SendJobTests(ClientFixture client)
        {
            this.client = client;
        }

        private static JObject Saved(string bizType, XElement receipt)
        {
            string file = Path.Combine(Folder, "data", "biz", bizType, receipt.Element("retData").Value + ".json");
            return JObject.Parse(File.ReadAllText(file));
        }

        /// <summary>The signature verifies over the ||-joined original text against the card's certificate.</summary>
        private static bool SignedByTheCard(JObject saved)
        {
            string original = string.Join("||", new[] { "userId", "platId", "msgType", "functionCode", "format", "compress", "data" }.Select(k => (string)saved[k]));
            byte[] cert;
            WSSPSecureAPI.SpcInitEnvEx();
            try
            {
                Assert.Equal(0u, WSSPSecureAPI.SpcGetSignCert(out cert));
            }
            finally
            {
                WSSPSecureAPI.SpcClearEnv();
            }
            return new X509Certificate2(cert).GetRSAPublicKey().VerifyData(Encoding.UTF8.GetBytes(original),
                Convert.FromBase64String((string)saved["signature"]), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
        }

        private static bool Done(params string[] names)
        {
            return names.All(n => Files("DEC", "InBox", "Successed_" + n + "(*").Length + Files("DEC", "InBox", "Failed_" + n + "(*").Length == 1);
        }

        private static XElement Receipt(string systemId, string prefix, string name)
        {
            return XElement.Load(Files(systemId, "InBox", prefix + "_" + name + "(*").Single());
        }

        [Fact]
        public void DeclarationsAreCheckedNumberedSignedConvertedSavedAndTheirPdfsUploaded()
        {
            string outBox = Box("DEC", "OutBox");
            Directory.CreateDirectory(outBox);
            DecEnvelope("DecXml").Save(Path.Combine(outBox, "DecXml.xml"));
            Zip(Path.Combine(outBox, "DecZip.zip"), Entry("DecZip.xml", DecEnvelope("DecZip", "invoice.pdf", "contract.pdf")),
                Entry("invoice.pdf", Pdf("Invoice")), Entry("contract.pdf", Pdf("Contract")));
            double maxProgress = 0;
            var wrapper = client.Monitor.JobsWithKey["Send-DEC"];
            // the job's counts are set total first, then resolved: read the percentage once both are in
            wrapper.PropertyChanged += (s, e) => maxProgress = e.PropertyName == "ResolvedNum" ? Math.Max(maxProgress, wrapper.ProcessNum) : maxProgress;

            Assert.True(client.Run("Send-DEC", () => Done("DecXml", "DecZip")));

            // the same job again, now sending JSON (the setting written in capitals), receipts in XML:
            // the server's retData, the business key, is no XML and is kept as text
            var setting = client.Config.GetJobConfiguration("DEC");
            setting.MsgFormat = "JSON";
            setting.RetFormat = "XML";
            client.Config.SetJobConfiguration(setting);
            try
            {
                Zip(Path.Combine(outBox, "DecJson.zip"), Entry("DecJson.xml", DecEnvelope("DecJson", "invoice.pdf")), Entry("invoice.pdf", Pdf("Invoice")));
                Assert.True(client.Run("Send-DEC", () => Done("DecJson")));
            }
            finally
            {
                setting.MsgFormat = "xml";
                setting.RetFormat = "json";
                client.Config.SetJobConfiguration(setting);
            }

            Assert.All(new[] { "DecXml", "DecZip", "DecJson" }, n => Assert.True(Files("DEC", "InBox", "Successed_" + n + "(*").Length == 1,
                string.Concat(Files("DEC", "InBox", "Failed_" + n + "(*").Select(File.ReadAllText))));
            Assert.Empty(Directory.GetFiles(outBox));
            string sent = Path.Combine(Box("DEC", "SentBox"), DateTime.Now.ToString("yyyy-MM-dd"));
            Assert.All(new[] { "DecJson_*.zip", "DecXml_*.xml", "DecZip_*.zip" }, p => Assert.Single(Directory.GetFiles(sent, p)));
            foreach (string file in Files("DEC", "InBox", "Successed_*"))
            {
                var stamp = DateTime.ParseExact(Regex.Match(file, @"_(\d{17})\.xml$").Groups[1].Value, "yyyyMMddHHmmssfff", CultureInfo.InvariantCulture);
                Assert.True(Math.Abs((DateTime.Now - stamp).TotalMinutes) < 10, file);
            }
            Assert.InRange(maxProgress, 1, 100);

            // XML: the declaration in the customs namespace, each PDF numbered, renamed, signed and uploaded
            JObject xmlSaved = Saved("dec", Receipt("DEC", "Successed", "DecZip"));
            Assert.Equal("xml", (string)xmlSaved["format"]);
            Assert.True(SignedByTheCard(xmlSaved));
            XNamespace dec = "http://www.chinaport.gov.cn/dec";
            var edocs = XElement.Parse((string)xmlSaved["data"]).Elements(dec + "EdocRealation").ToList();
            Assert.Equal(2, edocs.Count);
            foreach (var edoc in edocs)
            {
                string sn = edoc.Element(dec + "EdocOwnerName").Value;
                Assert.Equal(64, edoc.Element(dec + "EdocID").Value.Length);
                byte[] uploaded = File.ReadAllBytes(Path.Combine(Folder, "data", "upload", "DEC", sn + ".pdf"));
                Assert.True(uploaded.Length > Pdf("Contract").Length);
            }
            Assert.Equal("xml", (string)Saved("dec", Receipt("DEC", "Successed", "DecXml"))["format"]);

            // JSON: the server's names and shapes
            JObject json = JObject.Parse((string)Saved("dec", Receipt("DEC", "Successed", "DecJson"))["data"]);
            Assert.Equal("0102", (string)json["preDecHead"]["customMaster"]);
            Assert.Equal("CS001", (string)json["preDecHead"]["copNo"]);
            Assert.Equal("R001", (string)json["preDecHead"]["relativeId"]);
            Assert.Equal("2001100000", (string)json["decListVoList"][0]["preDecList"]["codeTs"]);
            Assert.Equal(new[] { "C001", "C002" }, json["preDecContainer"].Select(c => (string)c["containerNo"]));
            Assert.Equal("2", (string)json["preDecContainer"][1]["contSeqNo"]);
            Assert.Equal("11", (string)json["preDecLicense"][0]["acmpFormNo"]);
            var doc = (JObject)((JArray)json["preDecDoc"]).Single();
            Assert.Equal(new[] { "invoice.pdf", "1", "F", "DECEDOC" }, new[] { "entOrigFileName", "attSeqNo", "uploadOpTypeCode", "bizTypeCode" }.Select(k => (string)doc[k]));
        }

        [Fact]
        public void WrongCardPinGivesAFailedReceiptAndNothingIsSaved()
        {
            string outBox = Box("DEC", "OutBox");
            Directory.CreateDirectory(outBox);
            DecEnvelope("WrongPin").Save(Path.Combine(outBox, "WrongPin.xml"));
            string saved = Path.Combine(Folder, "data", "biz", "dec");
            Func<int> savedCount = () => Directory.Exists(saved) ? Directory.GetFiles(saved).Length : 0;
            int before = savedCount();
            client.Config.SetUserPin("12345678");
            try
            {
                Assert.True(client.Run("Send-DEC", () => Files("DEC", "InBox", "Failed_WrongPin(*").Length == 1));
            }
            finally
            {
                client.Config.SetUserPin(Pin);
            }

            Assert.Contains("口令错误", Receipt("DEC", "Failed", "WrongPin").Element("failInfo").Value);
            Assert.Equal(before, savedCount());
        }

        [Fact]
        public void UnusableFilesGetAFailedReceiptAndGoToFailBox()
        {
            string outBox = Box("DEC", "OutBox");
            Directory.CreateDirectory(outBox);
            File.WriteAllText(Path.Combine(outBox, "BadXml.xml"), "<SWImpMessage><SWImpHead>");
            Envelope("BadType", "SWDEC009", "0", Declaration()).Save(Path.Combine(outBox, "BadType.xml"));
            var invalid = DecEnvelope("BadXsd");
            invalid.Descendants("DecHead").Single().Add(new XElement("Unknown", "1"));
            invalid.Save(Path.Combine(outBox, "BadXsd.xml"));
            Zip(Path.Combine(outBox, "TwoXml.zip"), Entry("a.xml", DecEnvelope("a")), Entry("b.xml", DecEnvelope("b")));

            string[] names = { "BadXml", "BadType", "BadXsd", "TwoXml" };
            Assert.True(client.Run("Send-DEC", () => names.All(n => Files("DEC", "InBox", "Failed_" + n + "(*").Length == 1)));

            Assert.Empty(Directory.GetFiles(outBox));
            Assert.All(names, n => Assert.Single(Files("DEC", "FailBox", n + "_*")));
            Assert.Equal("_11", Receipt("DEC", "Failed", "BadXsd").Element("failCode").Value);
            Assert.Contains("Unknown", Receipt("DEC", "Failed", "BadXsd").Element("failInfo").Value);
            Assert.Contains("MsgType", Receipt("DEC", "Failed", "BadType").Element("failInfo").Value);
            Assert.Equal("错误的报文数", Receipt("DEC", "Failed", "TwoXml").Element("failInfo").Value);
            Assert.False(Directory.Exists(Path.Combine(Path.GetTempPath(), "DECTemp", "TwoXml")));
            Assert.Equal("CheckFormatFail", Receipt("DEC", "Failed", "BadXml").Element("failCode").Value);
        }

        [Fact]
        public void ManifestIsValidatedAndDeclared()
        {
            string outBox = Box("MFT", "OutBox");
            Directory.CreateDirectory(outBox);
            Envelope("Mft001", "MT1101", "2", Manifest("M001")).Save(Path.Combine(outBox, "Mft001.xml"));

            Assert.True(client.Run("Send-MFT", () => Files("MFT", "InBox", "Successed_Mft001*").Length == 1));

            JObject saved = Saved("mft", Receipt("MFT", "Successed", "Mft001"));
            Assert.Equal("MT1101", (string)saved["msgType"]);
            Assert.Equal("M001", XElement.Parse((string)saved["data"]).Descendants().Single(e => e.Name.LocalName == "MessageID").Value);
        }
    }
}
