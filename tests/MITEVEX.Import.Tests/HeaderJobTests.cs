using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SW.Task.Job;
using Xunit;
using static MITEVEX.Import.Tests.ClientFixture;
using static MITEVEX.Import.Tests.Messages;

namespace MITEVEX.Import.Tests
{
    /// <summary>The header job ("SendBefore-MFT", started with "Send-MFT") on raw manifests dropped into TempBox.</summary>
    [Collection("client")]
    public class HeaderJobTests
    {
        private readonly ClientFixture client;

        public HeaderJobTests(ClientFixture client)
        {
            this.client = client;
        }

        [Fact]
        public void RawManifestIsWrappedIntoOutBoxAndSentUnreadableOneFails()
        {
            foreach (string box in new[] { "TempBox", "OutBox", "InBox", "SentBox", "FailBox" })
            {
                // All five boxes exist before the job starts.
                Directory.CreateDirectory(Box("MFT", box));
            }
            string tempBox = Box("MFT", "TempBox");
            Manifest("M101").Save(Path.Combine(tempBox, "MftRaw.xml"));
            File.WriteAllText(Path.Combine(tempBox, "Broken.xml"), "not a manifest");
            // The zip holds an already enveloped manifest; it is forwarded as a zip named after
            // its inner entry.
            Zip(Path.Combine(tempBox, "MftStd.zip"), Entry("MftStdInner.xml", Envelope("MftStd", "MT1101", "2", Manifest("M102"))));

            // Starting Send-MFT also runs the header job; the wait lasts until all three receipts
            // are there.
            Assert.True(client.Run("Send-MFT", () => Files("MFT", "InBox", "Successed_MftRaw*").Length == 1
                && Files("MFT", "InBox", "Successed_MftStd*").Length == 1 && Files("MFT", "InBox", "Failed_Broken*").Length == 1));

            // Every dropped file, good or bad, leaves TempBox.
            Assert.Empty(Directory.GetFiles(tempBox));
            string day = DateTime.Now.ToString("yyyy-MM-dd");
            // Sent files are sorted into a folder named after today's date.
            var wrapped = XElement.Load(Directory.GetFiles(Path.Combine(Box("MFT", "SentBox"), day), "MftRaw_*.xml").Single());
            // The head built from a raw file takes the file name as CopMsgId and the fixed MT1101,
            // function 2 values.
            Assert.Equal(new[] { "MftRaw.xml", "MT1101", "2", "xml", "0", "1.0" }, wrapped.Element("SWImpHead").Elements().Select(e => e.Value));
            Assert.Equal("M101", wrapped.Descendants().Single(e => e.Name.LocalName == "MessageID").Value);
            Assert.Single(Directory.GetFiles(Path.Combine(Box("MFT", "SentBox"), day), "MftStdInner_*.zip"));
            Assert.Single(Directory.GetFiles(Path.Combine(Box("MFT", "FailBox"), day), "Broken_*.xml"));
            Assert.Equal("XMLConvertError", XElement.Load(Files("MFT", "InBox", "Failed_Broken*").Single()).Element("failCode").Value);
        }

        [Fact]
        public void SwitchingOnThePreSendJobOfARunningSendJobKeepsOneCopy()
        {
            int before = JobCollection.Jobs.Count;
            client.Monitor.JobsWithKey["Send-MFT"].IsStartedJob = true;
            try
            {
                client.Monitor.JobsWithKey["SendBefore-MFT"].IsStartedJob = true;
                // Send-MFT brings its pre-send job along, so there are two jobs; switching
                // SendBefore-MFT on as well must not add a third.
                Assert.Equal(before + 2, JobCollection.Jobs.Count);
            }
            finally
            {
                client.Monitor.JobsWithKey["Send-MFT"].IsStartedJob = false;
            }
            // Stopping Send-MFT removes both jobs again.
            Assert.Equal(before, JobCollection.Jobs.Count);
        }
    }
}
