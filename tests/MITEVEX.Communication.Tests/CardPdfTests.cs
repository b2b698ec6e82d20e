using System.Collections.Generic;
using System.IO;
using MITEVEX.Interface;
using Newtonsoft.Json.Linq;
using TelraLia.Plugin.Cus.Pdf.Tests;
using Xunit;

namespace MITEVEX.Communication.Tests
{
    /// <summary>
    /// ICardService's PDF batch check and sign, as 017 calls them: the card's security_ methods hand
    /// them to the PDF sign plug-in (stubs/iDocService) for the files of one folder.
    /// </summary>
    [Collection("client")]
    public class CardPdfTests : PdfFiles
    {
        private readonly ICardService card;

        public CardPdfTests(ClientFixture client)
        {
            card = client.Container.GetExportedValue<ICardService>("CardService");
        }

        [Fact]
        public void PdfBatchCheckAndSignOfAFolder()
        {
            // The check and the sign name the file relative to dir, so it is written there first.
            WritePdf("E1.pdf", MakePdf("edoc one"));

            var check = card.LocalPdfBatchCheck("DEC", "A100", dir, new List<string> { "E1.pdf" });
            Assert.True((bool)check["Result"], check.ToString());
            var file = check["Data"][0]["filesInfo"][0];
            Assert.Equal("E1.pdf", (string)file["fileName"]);
            // pdfInfo is parsed again from its text, so it must hold a JSON object with a
            // blankpage member.
            Assert.NotNull(JObject.Parse(file["pdfInfo"].ToString())["blankpage"]);

            Assert.True((bool)card.SpcInitEnv("DEC")["Result"]);
            // The finally clears the card even when an assertion fails, so later tests in the
            // collection find it closed.
            try
            {
                Assert.True((bool)card.VerifyPIN("DEC", Pin)["Result"]);
                var signed = card.LocalPdfBatchAddSign("DEC", "A100", dir, new List<PdfFileInfo>
                {
                    new PdfFileInfo { fileName = "E1.pdf", datetiem = "20240301120000", Edoc_code = "00000001", Edoc_Name = "发票" }
                });
                Assert.True((bool)signed["Result"], signed.ToString());
            }
            finally
            {
                card.SpcClearEnv("DEC");
            }
            // Same path: the signed PDF is expected to replace E1.pdf in dir.
            AssertSignedByCard(File.ReadAllBytes(Path.Combine(dir, "E1.pdf")));
        }
    }
}
