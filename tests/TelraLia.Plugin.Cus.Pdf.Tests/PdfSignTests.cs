using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelraLia.Plugin.Cus.Pdf.Tests
{
    /// <summary>
    /// The PDF sign plug-in (key "cuspdfsign_") on the PDF component of stubs/iDocService and the
    /// virtual card of stubs/SPSecureAPI.
    /// </summary>
    public class PdfSignTests : PdfFiles
    {
        private string SignedPdf(string name)
        {
            var result = Call("cuspdfsign_PdfAddSign", new { filePath = WritePdf(name, MakePdf(name)), Edoc_code = "00000001", destDir = Path.Combine(dir, "signed"), passwd = Pin });
            Assert.True((bool)result["Result"], result.ToString());
            return (string)result["Data"][0]["Path"];
        }

        private static string Xml(byte[] pdf)
        {
            return "<DecMessage><EdocCode>00000004</EdocCode><EdocContent>" + Convert.ToBase64String(pdf) + "</EdocContent></DecMessage>";
        }

        private static byte[] XmlPdf(string xmlFile)
        {
            var doc = new XmlDocument();
            doc.Load(xmlFile);
            return Convert.FromBase64String(doc.SelectSingleNode("DecMessage/EdocContent").InnerText);
        }

        [Fact]
        public void PdfViewReportsTheFile()
        {
            var result = Call("cuspdfsign_PdfView", new { filePath = WritePdf("v.pdf", MakePdf("view")), title = "报关单" });

            Assert.True((bool)result["Result"], result.ToString());
            Assert.Equal("000", (string)result["Data"][0]["retcode"]);
            Assert.Equal("报关单", (string)result["Data"][0]["fileName"]);
            Assert.Equal("1", (string)result["Data"][0]["pagecount"]);
        }

        // A PDF from a web server on a port of its own, fetched with a session cookie whose value
        // ends in '='.
        [Fact]
        public void PdfViewFetchesAUrlWithTheSessionCookie()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string cookie = null;
            using (var server = new HttpListener())
            {
                server.Prefixes.Add("http://127.0.0.1:" + port + "/");
                server.Start();
                server.BeginGetContext(ar =>
                {
                    var context = server.EndGetContext(ar);
                    cookie = context.Request.Headers["Cookie"];
                    var pdf = MakePdf("web");
                    context.Response.OutputStream.Write(pdf, 0, pdf.Length);
                    context.Response.Close();
                }, null);

                var result = Call("cuspdfsign_PdfView", new { filePath = "http://127.0.0.1:" + port + "/p.pdf", cookies = "JSESSIONID=YWJj=", title = "报关单" });

                Assert.True((bool)result["Result"], result.ToString());
                Assert.Equal("1", (string)result["Data"][0]["pagecount"]);
                Assert.Equal("JSESSIONID=YWJj=", cookie);
            }
        }

        [Fact]
        public void PdfCheckReportsPagesResolutionAndFonts()
        {
            var result = Call("cuspdfsign_PdfCheck", new { filePath = WritePdf("c.pdf", MakePdf("check")) });

            Assert.True((bool)result["Result"], result.ToString());
            Assert.Equal("1", (string)result["Data"][0]["validStatus"]);
            Assert.Equal("1", (string)result["Data"][0]["blankpage"]);
            Assert.Equal("72", (string)result["Data"][0]["resolution"]);
            Assert.Equal("文件:c.pdf 没有嵌入字体信息.\n", (string)result["Data"][1]["pdfFontsInfo"]);
        }

        [Fact]
        public void PdfCheckFailsABlankPageUnderTheCustomsRule()
        {
            var result = Call("cuspdfsign_PdfCheck", new { filePath = WritePdf("b.pdf", MakePdf("blank", 0, true)), blankBookAuthorityCheck = true });

            Assert.False((bool)result["Result"]);
            Assert.Equal("字体或空白页检查未通过!", (string)result["Error"][0]);
            Assert.Equal("Err:Custom40000", (string)result["Error"][1]);
            Assert.Contains("第 2 页是空白页", (string)result["Error"][3]["pdfCheckExpInfo"]);
        }

        [Fact]
        public void PdfCheckRejectsAMissingFile()
        {
            var missing = Path.Combine(dir, "none.pdf");

            var result = Call("cuspdfsign_PdfCheck", new { filePath = missing });

            Assert.Equal(new[] { "文件读取错误 文件[" + missing + "]不存在", "Err:Base60002" }, result["Error"].ToObject<string[]>());
        }

        [Fact]
        public void PdfCheckRejectsAFileThatIsNotAPdf()
        {
            var result = Call("cuspdfsign_PdfCheck", new { filePath = WritePdf("n.pdf", new byte[] { 0x50, 0x4B, 3, 4, 0, 0, 0, 0 }) });

            Assert.False((bool)result["Result"]);
            Assert.StartsWith("101 ", (string)result["Error"][0]);
            Assert.Equal("Err:Custom40000", (string)result["Error"][1]);
        }

        [Fact]
        public void PdfCheckRejectsTooManyBytesPerPage()
        {
            var result = Call("cuspdfsign_PdfCheck", new { filePath = WritePdf("big.pdf", MakePdf("big", 500001)) });

            Assert.Equal(new[] { "000 PDF页平均字节数超限", "Err:Custom40000" }, result["Error"].ToObject<string[]>());
        }

        [Fact]
        public void PdfFileBatchCheckReportsEachFile()
        {
            var small = WritePdf("s.pdf", MakePdf("small"));
            var large = WritePdf("l.pdf", MakePdf("large", 2000));

            var result = Call("cuspdfsign_PdfFileBatchCheck", new { assono = "A1", fileSize = "1K", filesInfo = new[] { new { filePath = small }, new { filePath = large } } });

            Assert.False((bool)result["Result"]);
            Assert.Equal("PDF批量检查失败.", (string)result["Error"][0]);
            var files = result["Error"][2]["filesInfo"];
            Assert.Equal("A1", (string)result["Error"][2]["assono"]);
            Assert.Equal(new[] { "1", "-1" }, files.Select(f => (string)f["status"]).ToArray());
            Assert.Equal("文件大小不符合要求.", (string)files[1]["pdfCheckExpInfo"]);
        }

        [Fact]
        public void PdfCheckSignVerifiesTheSignature()
        {
            var result = Call("cuspdfsign_PdfCheckSign", new { filePath = SignedPdf("cs.pdf") });

            Assert.True((bool)result["Result"], result.ToString());
            Assert.Equal("1", (string)result["Data"][0]["signStatus"]);
        }

        [Fact]
        public void PdfCheckSignFailsWhenTheSignatureDoesNotVerify()
        {
            var signed = File.ReadAllBytes(SignedPdf("t.pdf"));
            signed[Array.IndexOf(signed, (byte)'(') + 1] ^= 1;

            var result = Call("cuspdfsign_PdfCheckSign", new { fileContent = Convert.ToBase64String(signed) });

            Assert.False((bool)result["Result"]);
            Assert.Equal("PDF验签失败!", (string)result["Error"][0]);
            Assert.Equal("Err:Custom40101", (string)result["Error"][1]);
        }

        [Fact]
        public void PdfAddSignSignsWithTheCard()
        {
            var source = MakePdf("add");
            var result = Call("cuspdfsign_PdfAddSign", new { filePath = WritePdf("a.pdf", source), Edoc_code = "00000001", destDir = Path.Combine(dir, "${CardID}"), passwd = Pin });

            Assert.True((bool)result["Result"], result.ToString());
            var signed = File.ReadAllBytes((string)result["Data"][0]["Path"]);
            Assert.Equal(source.Length, AssertSignedByCard(signed));
            Assert.Equal(source, signed.Take(source.Length).ToArray());
        }

        [Fact]
        public void PdfAddSignWithoutPinOnAClosedCardGivesTheCardsError()
        {
            var result = Call("cuspdfsign_PdfAddSign", new { filePath = WritePdf("a.pdf", MakePdf("closed")), Edoc_code = "00000001" });

            Assert.Equal(new[] { "卡环境未初始化,请先打开卡(SpcInitEnvEx)", "Err:Custom51580" }, result["Error"].ToObject<string[]>());
        }

        [Fact]
        public void FilePdfAddSignSignsTheFileInPlace()
        {
            var file = WritePdf("f.pdf", MakePdf("in place"));

            var result = Call("cuspdfsign_FilePdfAddSign", new { filePath = file, Edoc_code = "00000003", passwd = Pin });

            Assert.True((bool)result["Result"], result.ToString());
            Assert.Equal(new FileInfo(file).Length, (long)result["Data"][0]["FileSize"]);
            AssertSignedByCard(File.ReadAllBytes(file));
            Assert.Equal(new[] { file }, Directory.GetFiles(dir));
        }

        [Fact]
        public void FilePdfAddSignLeavesTheFileUnderItsNameWhenSigningFails()
        {
            var file = WritePdf("f.pdf", new byte[] { 1, 2, 3, 4, 5 });

            var result = Call("cuspdfsign_FilePdfAddSign", new { filePath = file, Edoc_code = "00000003", passwd = Pin });

            Assert.False((bool)result["Result"]);
            Assert.Contains("获取摘要失败", (string)result["Error"][0]);
            Assert.Equal("Err:Custom60010", (string)result["Error"][1]);
            Assert.Equal(new[] { file }, Directory.GetFiles(dir));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, File.ReadAllBytes(file));
        }

        [Fact]
        public void PdfFileBatchAddSignReplacesEachFileWithItsSignedCopy()
        {
            WritePdf("a.pdf", MakePdf("a"));
            WritePdf("b.pdf", MakePdf("b"));

            var result = Call("cuspdfsign_PdfFileBatchAddSign", new
            {
                assono = "A2", sysname = "test", rootPath = dir, replace = "Y", passwd = Pin, destDir = Path.Combine(dir, "out"),
                filesInfo = new[] { new { filePath = "a.pdf", Edoc_code = "00000001" }, new { filePath = "b.pdf", Edoc_code = "00000002" } },
            });

            Assert.True((bool)result["Result"], result.ToString());
            Assert.Equal(new[] { "2", "2" }, result["Data"][0]["filesInfo"].Select(f => (string)f["status"]).ToArray());
            AssertSignedByCard(File.ReadAllBytes(Path.Combine(dir, "a.pdf")));
            AssertSignedByCard(File.ReadAllBytes(Path.Combine(dir, "b.pdf")));
        }

        [Fact]
        public void PdfFileBatchCheckAndSignSignsOnlyTheFilesThatPass()
        {
            var good = WritePdf("g.pdf", MakePdf("good"));
            var bad = WritePdf("x.pdf", new byte[] { 1, 2, 3, 4, 5 });

            var result = Call("cuspdfsign_PdfFileBatchCheckAndSign", new
            {
                assono = "A3", sysname = "test", passwd = Pin, destDir = Path.Combine(dir, "out"),
                filesInfo = new[] { new { filePath = good, Edoc_code = "00000001" }, new { filePath = bad, Edoc_code = "00000001" } },
            });

            Assert.False((bool)result["Result"]);
            Assert.Equal("PDF批量检查或加签失败.", (string)result["Error"][0]);
            var files = result["Error"][2]["filesInfo"];
            Assert.Equal(new[] { "2", "-1" }, files.Select(f => (string)f["status"]).ToArray());
            AssertSignedByCard(File.ReadAllBytes((string)files[0]["pdfSignedFilePath"]));
        }

        [Fact]
        public void PdfXmlAddSignPutsTheSignedPdfBackIntoTheXml()
        {
            var xml = Path.Combine(dir, "d.xml");
            File.WriteAllText(xml, Xml(MakePdf("xml")));

            var result = Call("cuspdfsign_PdfXmlAddSign", new { filePath = xml, FileContent_nodepath = "DecMessage/EdocContent", Edoc_code_nodepath = "DecMessage/EdocCode", passwd = Pin });

            Assert.True((bool)result["Result"], result.ToString());
            Assert.Equal(Path.Combine(dir, "d.xml.signed"), (string)result["Data"][0]["Path"]);
            AssertSignedByCard(XmlPdf(Path.Combine(dir, "d.xml.signed")));
        }

        [Fact]
        public void PdfXmlBatchAddSignReplacesEachXml()
        {
            File.WriteAllText(Path.Combine(dir, "1.xml"), Xml(MakePdf("one")));
            File.WriteAllText(Path.Combine(dir, "2.xml"), Xml(MakePdf("two")));

            var result = Call("cuspdfsign_PdfXmlBatchAddSign", new
            {
                rootPath = dir, replace = "Y", passwd = Pin, FileContent_nodepath = "DecMessage/EdocContent", Edoc_code_nodepath = "DecMessage/EdocCode",
                filesInfo = new[] { new { filePath = "1.xml" }, new { filePath = "2.xml" } },
            });

            Assert.True((bool)result["Result"], result.ToString());
            Assert.Equal(new[] { "2", "2" }, result["Data"][0]["filesInfo"].Select(f => (string)f["status"]).ToArray());
            AssertSignedByCard(XmlPdf(Path.Combine(dir, "1.xml")));
            AssertSignedByCard(XmlPdf(Path.Combine(dir, "2.xml")));
        }

        [Fact]
        public void PdfXmlDirAddSignSignsTheXmlFilesOfTheFolder()
        {
            File.WriteAllText(Path.Combine(dir, "e.xml"), Xml(MakePdf("dir")));
            File.WriteAllText(Path.Combine(dir, "note.txt"), "not xml");

            var result = Call("cuspdfsign_PdfXmlDirAddSign", new { rootPath = dir, passwd = Pin, FileContent_nodepath = "DecMessage/EdocContent", Edoc_code_nodepath = "DecMessage/EdocCode" });

            Assert.True((bool)result["Result"], result.ToString());
            var files = (JArray)result["Data"][0]["filesInfo"];
            Assert.Single(files);
            Assert.Equal(Path.Combine(dir, "e.xml.signed"), (string)files[0]["outFilePath"]);
            AssertSignedByCard(XmlPdf(Path.Combine(dir, "e.xml.signed")));
        }
    }
}
