using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MITEVEX.Imp.FormProcessorBase;
using MITEVEX.Imp.IFormProcessor;
using Xunit;
using static MITEVEX.Import.Tests.ClientFixture;
using static MITEVEX.Import.Tests.Messages;

namespace MITEVEX.Import.Tests
{
    /// <summary>The receipt job ("Receive-DEC") fetching the receipts of what was saved.</summary>
    [Collection("client")]
    public class ReceiptJobTests
    {
        private readonly ClientFixture client;

        public ReceiptJobTests(ClientFixture client)
        {
            this.client = client;
        }

        [Fact]
        public void ReceiptsOfSavedDeclarationsAreWrittenToInBoxAndCounted()
        {
            Directory.CreateDirectory(Box("DEC", "OutBox"));
            DecEnvelope("DecForReceipt").Save(Path.Combine(Box("DEC", "OutBox"), "DecForReceipt.xml"));
            Assert.True(client.Run("Send-DEC", () => Files("DEC", "InBox", "Successed_DecForReceipt*").Length == 1));
            string bizKey = XElement.Load(Files("DEC", "InBox", "Successed_DecForReceipt*").Single()).Element("retData").Value;

            Assert.True(client.Run("Receive-DEC", () => Files("DEC", "InBox", "Receipt_" + bizKey + "_*").Length == 1));

            var receipt = XElement.Load(Files("DEC", "InBox", "Receipt_" + bizKey + "_*").Single());
            Assert.Equal("SWImpRep", receipt.Name.LocalName);
            Assert.Equal(new[] { "1", bizKey, "dec" }, new[] { "ResultFlag", "BizSeqNo", "BizType" }.Select(n => receipt.Element(n).Value));
            Assert.Contains(bizKey, receipt.Element("RetData").Element("Receipt").Value);
            var wrapper = client.Monitor.JobsWithKey["Receive-DEC"];
            Assert.True(WaitFor(() => wrapper.ResolvedNum == Files("DEC", "InBox", "Receipt_*").Length, 10));
            Assert.Equal(Files("DEC", "InBox", "Successed_*").Length, wrapper.TotalNum);
        }

        [Fact]
        public void ReceiptOfADeclaredManifestIsWrittenToItsInBox()
        {
            Directory.CreateDirectory(Box("MFT", "OutBox"));
            Envelope("MftForReceipt", "MT1101", "2", Manifest("M201")).Save(Path.Combine(Box("MFT", "OutBox"), "MftForReceipt.xml"));
            Assert.True(client.Run("Send-MFT", () => Files("MFT", "InBox", "Successed_MftForReceipt*").Length == 1));
            string bizKey = XElement.Load(Files("MFT", "InBox", "Successed_MftForReceipt*").Single()).Element("retData").Value;

            Assert.True(client.Run("Receive-MFT", () => Files("MFT", "InBox", "Receipt_" + bizKey + "_*").Length == 1));

            var receipt = XElement.Load(Files("MFT", "InBox", "Receipt_" + bizKey + "_*").Single());
            Assert.Equal(new[] { bizKey, "MT1101" }, new[] { "bizKey", "msgType" }.Select(n => receipt.Element(n).Value));
        }

        private sealed class ReceiptSaver : SWRetProcessorBase
        {
            public static void Save(List<XElement> receipts, FormContext context)
            {
                SaveReceipt(receipts, context);
            }
        }

        [Fact]
        public void ManyReceiptsForOneKeyInOneCallAreAllKept()
        {
            string inBox = Path.Combine(Path.GetTempPath(), "receipts-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(inBox);
            var receipt = new XElement("SWImpRep", new XElement("BizSeqNo", "K1"),
                new XElement("RetData", Enumerable.Range(1, 20).Select(i => new XElement("Receipt", new XElement("Entry", i)))));
            var context = new FormContext { SystemId = "MFT", InBoxPath = inBox, HasSendBeforeJob = true, SendBeforeEnable = true };

            ReceiptSaver.Save(new List<XElement> { receipt, new XElement(receipt) }, context);

            Assert.Equal(40, Directory.GetFiles(inBox, "Receipt_K1_*.xml").Length);
            Directory.Delete(inBox, true);
        }
    }
}
