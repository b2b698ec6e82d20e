using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using MITEVEX.Core.StartPage.Base;
using MITEVEX.Core.StartPage.Models;
using MITEVEX.Module.Core.Login.Models;
using Newtonsoft.Json.Linq;
using SW.ITerminalSerivces;
using Xunit;

namespace MITEVEX.Start.Tests
{
    /// <summary>
    /// This class shares the collection's one server and login.
    /// </summary>
    [Collection("start")]
    public class StartTests
    {
        private readonly StartFixture client;

        private readonly Data_StartPage pageData;

        public StartTests(StartFixture client)
        {
            this.client = client;
            // xUnit builds a new instance per test, so the start page files are reset before every
            // test.
            client.ResetStartPage();
            pageData = (Data_StartPage)client.Container.GetExportedValue<DynamicObject>("Data_StartPage");
        }

        [Fact]
        public void LoginPageOfTheSettingAndItsReplyGiveUserInfoAndSession()
        {
            // The setting keeps its own port. The fixture swaps in the real port only when it
            // makes the requests.
            Assert.Equal("http://127.0.0.1:18080/cas/login", LoginParameters.GetParameter().CASUrl);
            // the form: not a login result for checkHTML
            Assert.Contains("<form", client.LoginPage);
            // The page is lowered first, so the key is caught in any letter case.
            Assert.DoesNotContain("\"resultflag\":", client.LoginPage.ToLower());

            dynamic userInfo = client.Container.GetExportedValue<DynamicObject>("User_UserInfo");
            Assert.Equal("1", userInfo.resultFlag);
            Assert.Equal(StartFixture.Account, userInfo.data.accountName);
            // The show name is the person's name and the company, on two lines.
            Assert.Equal("张三\n示例报关有限公司", userInfo.getShowName());

            dynamic dataLayer = client.DataLayer;
            Assert.Equal((string)JObject.Parse(client.LoginReply)["sessionId"], dataLayer.SessionId);
            Assert.Equal("示例报关有限公司", dataLayer.EtpsName);
            Assert.Equal(new[] { "8800000000001" }, dataLayer.Cards);
            Assert.Equal(client.ServerUrl, dataLayer.ServerAdress);
            Assert.StartsWith("JSESSIONID=", (string)dataLayer.Cookies);
        }

        [Fact]
        public void StartPageDataIsReadFromTheShippedFileAndSavedPerUser()
        {
            StartPageData shipped = pageData.getData();
            Assert.Empty(shipped.Plugin);
            Assert.Equal(new[] { "#a3d768", "#2b579a" }, shipped.Setting.Select(s => s.Value));
            Assert.Empty(shipped.FavoritePlugin.FavoritePlugin);

            // This writes the per-user file. The setting values from the common file carry over
            // into it, as the next checks show.
            Assert.True(pageData.SetPlugins(new List<Plugin> { Tile("P0001", "BatchImport") }));

            StartPageData saved = pageData.getData();
            Assert.Equal("BatchImport", saved.Plugin.Single().Name);
            Assert.Equal("#2b579a", saved.Setting[1].Value);
            Assert.True(File.Exists(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Config", StartFixture.Account, "startpage.xml")));
        }

        [Fact]
        public void FavouriteIsToggledAndSavedOnlyWhenTheServerAgrees()
        {
            // P9999 is a plug-in the server does not know.
            pageData.SetPlugins(new List<Plugin> { Tile("P0001", "BatchImport"), Tile("P9999", "Ghost") });

            Assert.True(pageData.setFavorites("BatchImport", true));
            Assert.True(pageData.isFavorites("BatchImport"));
            // the server refuses a plug-in it does not know: nothing is saved
            Assert.False(pageData.setFavorites("Ghost", true));
            Assert.False(pageData.isFavorites("Ghost"));
            var service = client.Container.GetExportedValue<ITerminalService>("TerminalService");
            // The server holds only the favourite it accepted.
            Assert.Equal(new[] { "P0001" }, service.GetFavorites(StartFixture.Account).Select(p => p.PluginId));

            Assert.True(pageData.setFavorites("BatchImport", false));
            Assert.False(pageData.isFavorites("BatchImport"));
        }

        private static Plugin Tile(string id, string name)
        {
            return new Plugin { Id = id, Name = name, Title = name, RegionName = "MainRegion", RegionURL = "MITEVEX.Imp." + name + ".Views.Index" };
        }
    }
}
