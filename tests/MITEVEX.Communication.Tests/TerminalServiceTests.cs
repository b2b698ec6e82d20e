using System.Linq;
using Microsoft.SW.Common.Hardware;
using Microsoft.SW.Common.Hardware.Models;
using SW.ITerminalSerivces;
using Xunit;

namespace MITEVEX.Communication.Tests
{
    [Collection("client")]
    public class TerminalServiceTests
    {
        private readonly ClientFixture client;

        private readonly ITerminalService service;

        public TerminalServiceTests(ClientFixture client)
        {
            this.client = client;
            service = client.Container.GetExportedValue<ITerminalService>("TerminalService");
        }

        [Fact]
        public void FirstStartRegistersWithAnAreaAndTheNextStartFindsTheClientId()
        {
            string hid = SealedHid();
            // A freshly sealed id has never been registered, so the lookup finds nothing yet.
            Assert.Null(service.SearchClientId(hid, ""));

            // Single throws if the server lists area 2200 none or several times.
            var area = service.GetAreaList().Single(a => a.AreaCode == "2200");
            var hdInfo = new ClientHDInfo
            {
                HID = hid, MacAddress = HardwareUtility.GetNetCardMACAddress(), CPUSerial = HardwareUtility.GetCPUSerial(),
                HdSerialNo = HardwareUtility.GetHardDiskSerialNumber(), MemModel = HardwareUtility.GetMemModel(), OSVersion = HardwareUtility.GetOSVersion()
            };
            var created = service.CreateClientID(hdInfo, area);
            // The new client id starts with the code of the area it was registered in.
            Assert.StartsWith("2200", created.HDInfo.ClientID);
            Assert.Equal(client.ServerUrl, created.AreaInfo.AreaServer);

            // next start: a new random number seals the same machine differently
            string nextHid = SealedHid();
            // Two seals of the same machine differ, yet the lookup must still find the one
            // registration.
            Assert.NotEqual(hid, nextHid);
            var found = service.SearchClientId(nextHid, "");
            Assert.Equal(created.HDInfo.ClientID, found.HDInfo.ClientID);
            Assert.Equal("上海", found.AreaInfo.AreaCName);
        }

        /// <summary>
        /// This machine's id sealed with a new random number, one whose Base64 has a '+': the query
        /// (GET) must carry it URL-encoded to reach the server unchanged.
        /// </summary>
        private string SealedHid()
        {
            // Tries up to 100 random numbers; First throws if none of them seals to a string
            // containing '+'.
            return Enumerable.Range(0, 100).Select(i => CharacterCode.GetSealedNewInstallId(service.GetRandomNumber())).First(h => h.Contains("+"));
        }

        [Fact]
        public void AreaListComesFromTheServer()
        {
            var areas = service.GetAreaList();

            // The codes must come back in the server's order.
            Assert.Equal(new[] { "1100", "2200", "5300" }, areas.Select(a => a.AreaCode));
            Assert.Equal("北京", areas[0].ToString());
        }

        [Fact]
        public void PluginsByAreaAndFavouritesSetAndRefused()
        {
            client.Login();
            Assert.Equal(new[] { "P0001", "P0002" }, service.GetPluginList("2200").Select(p => p.PluginId));
            Assert.Equal("MITEVEX.Imp.BatchImport.Views.Index", service.GetPluginList("1100").Single().NavigationUri);

            // "1" means the favourites were accepted.
            Assert.Equal("1", service.SetFavorites(ClientFixture.Account, new[] { "P0002", "P0001" }));
            // "0" is the refusal, both for an unknown plugin and for another account.
            Assert.Equal("0", service.SetFavorites(ClientFixture.Account, new[] { "P9999" }));
            Assert.Equal("0", service.SetFavorites("someoneElse", new[] { "P0001" }));

            // Favourites keep the order they were set in; they are not sorted.
            Assert.Equal(new[] { "P0002", "P0001" }, service.GetFavorites(ClientFixture.Account).Select(p => p.PluginId));
        }
    }
}
