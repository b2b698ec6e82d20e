using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MITEVEX.Imp.IJobConfigService.Models;
using Xunit;
using static MITEVEX.Import.Tests.ClientFixture;

namespace MITEVEX.Import.Tests
{
    /// <summary>The job configuration service over data\config\DFWJobSettings.xml.</summary>
    [Collection("client")]
    public class JobConfigTests
    {
        private readonly ClientFixture client;

        public JobConfigTests(ClientFixture client)
        {
            this.client = client;
        }

        [Fact]
        public void SavesMergeBySystemIdAndKeepThePinEncrypted()
        {
            var all = client.Config.GetAllJobConfigurations();
            Assert.Equal(new[] { "DEC:SWDEC001:FolderWatcherJob:SWRetProcessorJob", "MFT:*:FolderWatcherJob:SWRetProcessorJob" },
                all.FormSettings.Select(f => f.SystemId + ":" + f.FormId + ":" + f.SendJob + ":" + f.ReceiveJob).OrderBy(f => f));

            client.Config.SetJobConfiguration(new FormSetting { SystemId = "CDS", FormId = "*", OutBox = Box("CDS", "OutBox"), MaxDegreeOfParallelism = 1 });
            var mft = all.FormSettings.Single(f => f.SystemId == "MFT");
            mft.IsBizCheck = true;
            all.FormSettings.Remove(all.FormSettings.Single(f => f.SystemId == "DEC"));
            client.Config.SaveAllJobConfigurations(all);

            string pin;
            Assert.True(client.Config.GetJobConfiguration("MFT", out pin).IsBizCheck);
            Assert.Equal(Pin, pin);
            Assert.Equal(Box("DEC", "OutBox"), client.Config.GetJobConfiguration("DEC").OutBox);
            Assert.Equal(Box("CDS", "OutBox"), client.Config.GetJobConfiguration("CDS").OutBox);
            var file = XElement.Load(Path.Combine(Folder, "data", "config", "DFWJobSettings.xml"));
            Assert.Equal(new[] { "CDS", "DEC", "MFT" }, file.Descendants("FormSetting").Select(f => (string)f.Attribute("SystemId")).OrderBy(f => f));
            Assert.NotEqual(Pin, file.Element("UserPin").Value);
            Assert.Equal("1", file.Element("TimeInterval").Value);

            mft.IsBizCheck = false;
            client.Config.SetJobConfiguration(mft);
        }

        [Fact]
        public void AFailedSaveReachesTheCaller()
        {
            string file = Path.Combine(Folder, "data", "config", "DFWJobSettings.xml");
            client.Config.SetJobConfiguration(client.Config.GetJobConfiguration("DEC"));
            string saved = File.ReadAllText(file);
            File.Delete(file);
            Directory.CreateDirectory(file);
            try
            {
                Assert.ThrowsAny<Exception>(() => client.Config.SaveAllJobConfigurations(client.Config.GetAllJobConfigurations()));
            }
            finally
            {
                Directory.Delete(file);
                File.WriteAllText(file, saved);
            }
        }
    }
}
