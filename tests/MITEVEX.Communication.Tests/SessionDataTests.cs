using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SW.Event;
using Microsoft.SW.Event.CommunicationServices;
using MITEVEX.Common.Helper;
using MITEVEX.Interface;
using Xunit;

namespace MITEVEX.Communication.Tests
{
    [Collection("client")]
    public class SessionDataTests
    {
        private readonly ClientFixture client;

        public SessionDataTests(ClientFixture client)
        {
            this.client = client;
            client.Login();
        }

        [Fact]
        public void CodeTablesAreFetchedCachedReadBackAndQueriedLive()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "codetable");
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            dynamic codeTable = client.DataLayer.CodeTable;

            Assert.True(codeTable.InitializeParamInfo());
            Assert.True(File.Exists(Path.Combine(folder, "paramInfo.xml")));
            IEnumerable<XElement> edocTypes = codeTable.EDOC_TYPE;
            Assert.Equal(5, edocTypes.Count());
            var saved = XElement.Load(Path.Combine(folder, "par", "EDOC_TYPE.xml"));
            Assert.Equal("20240301120000", saved.Element("VersionTime").Value);
            Assert.Equal("发票", ZipHelper.GZipDecompressString(saved.Element("Node").Element("edocTypeNm").Value));
            Assert.Equal("装箱单", codeTable.GetMemeberValueByKey("EDOC_TYPE", "edocTypeCd", "00000002", "edocTypeNm"));
            // a table stored by an earlier run and not versioned by the server: read back from its file
            new XElement("Root", new XElement("VersionTime", ""),
                new XElement("Node", new XElement("currCd", ZipHelper.GZipCompressString("142")), new XElement("currNm", ZipHelper.GZipCompressString("人民币(本地)"))))
                .Save(Path.Combine(folder, "par", "CURR.xml"));
            Assert.Equal("人民币(本地)", codeTable.GetMemeberValueByKey("CURR", "currCd", "142", "currNm"));
            // the same table stored under another system is read from its own file
            Directory.CreateDirectory(Path.Combine(folder, "xyz"));
            new XElement("Root", new XElement("VersionTime", ""),
                new XElement("Node", new XElement("currCd", ZipHelper.GZipCompressString("142")), new XElement("currNm", ZipHelper.GZipCompressString("人民币(xyz)"))))
                .Save(Path.Combine(folder, "xyz", "CURR.xml"));
            Assert.Equal("人民币(xyz)", codeTable.GetMemeberValueByKey("CURR@xyz", "currCd", "142", "currNm"));

            IEnumerable<XElement> live = codeTable.Query("CURR", "currCd='502' and currSymbol='USD'");
            Assert.Equal("美元", live.Single().Element("currNm").Value);
            Assert.Empty((IEnumerable<XElement>)codeTable.Query("NO_SUCH_TABLE"));
        }

        [Fact]
        public void ExpiredSessionGivesC16AndStopsTheJobs()
        {
            UserCookieTimeoutData timeout = null;
            Action<UserCookieTimeoutData> onTimeout = d => timeout = d;
            EventAggregatorRepository.EventAggregator.GetEvent<UserCookieTimeoutEvent>().Subscribe(onTimeout);
            client.DataLayer.Cookies = "JSESSIONID=0123456789ABCDEF";
            try
            {
                var header = XElement.Parse("<root><userId>" + ClientFixture.Account + "</userId><data>{\"bizType\":\"dec\"}</data></root>");
                var reply = client.Container.GetExportedValue<ICommunicationService>("CommunicationService").Send<XElement>("", "SW.Imp.GetReceipt", header);

                Assert.Equal("C16", reply.Element("failCode").Value);
                Assert.True(timeout.IsStopJob);
            }
            finally
            {
                EventAggregatorRepository.EventAggregator.GetEvent<UserCookieTimeoutEvent>().Unsubscribe(onTimeout);
            }
        }
    }
}
