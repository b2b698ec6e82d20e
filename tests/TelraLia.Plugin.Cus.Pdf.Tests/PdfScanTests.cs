using System;
using System.IO;
using TelraLia.Plugin.Cus.Security;
using Xunit;

namespace TelraLia.Plugin.Cus.Pdf.Tests
{
    /// <summary>
    /// The PDF scan plug-in (key "cuspdfscan_") on the virtual scanner of stubs/iDocScanInterface and
    /// the virtual card of stubs/SPSecureAPI, both with their state beside the test assembly.
    /// </summary>
    public class PdfScanTests : PdfFiles
    {
        /// <summary>
        /// The virtual scanner's state file beside the test assembly says whether the driver is
        /// installed. A fresh one reports it installed, so Data is [0].
        /// </summary>
        [Fact]
        public void ScanInitializeReportsTheInstalledDriver()
        {
            var result = Call("cuspdfscan_PdfScanScanInitialize", new { });

            Assert.True((bool)result["Result"], result.ToString());
            Assert.Equal(new[] { 0 }, result["Data"].ToObject<int[]>());
        }

        [Fact]
        public void ScanInitializeFailsWhenTheDriverIsNotInstalled()
        {
            var state = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iDocScanInterface.scanner");
            // Initialize once so that the scanner state file exists before it is read and edited
            // below.
            Call("cuspdfscan_PdfScanScanInitialize", new { });
            var saved = File.ReadAllText(state);
            File.WriteAllText(state, saved.Replace("installed=1", "installed=0"));
            try
            {
                var result = Call("cuspdfscan_PdfScanScanInitialize", new { });

                Assert.False((bool)result["Result"]);
                Assert.Equal(new object[] { 1L, "Err:Base60200" }, result["Error"].ToObject<object[]>());
            }
            finally
            {
                // Put the state back so the other tests still find the driver installed.
                File.WriteAllText(state, saved);
            }
        }

        [Fact]
        public void PdfScanWritesACardSignedPdfToThePathAsked()
        {
            var target = Path.Combine(dir, "scan", "receipt.pdf");
            Directory.CreateDirectory(Path.GetDirectoryName(target));

            var result = Call("cuspdfscan_PdfScan", new { Edoc_code = "00000001", Edoc_Name = "发票", fileFullPath = target, passwd = Pin });

            Assert.True((bool)result["Result"], result.ToString());
            Assert.Equal(target, (string)result["Data"][0]);
            AssertSignedByCard(File.ReadAllBytes(target));
        }

        [Fact]
        public void PdfScanAsPemReturnsTheSignedScanAsBase64()
        {
            var result = Call("cuspdfscan_PdfScanAsPEM", new { Edoc_code = "00000002", passwd = Pin });

            Assert.True((bool)result["Result"], result.ToString());
            AssertSignedByCard(Convert.FromBase64String((string)result["Data"][0]));
        }

        [Fact]
        public void PdfScanWithAWrongPinGivesTheCardsError()
        {
            // a right PIN first, so that the tries left are known
            Assert.Equal(0u, WSSPSecureAPI.SpcInitEnvEx());
            Assert.Equal(0u, WSSPSecureAPI.SpcVerifyPIN(Pin));
            // Close the card again, so the plug-in has to open it and check the PIN itself.
            WSSPSecureAPI.SpcClearEnv();

            var result = Call("cuspdfscan_PdfScan", new { Edoc_code = "00000001", passwd = "12345678" });

            Assert.False((bool)result["Result"]);
            // The right PIN above resets the count. A card allows five tries, so one wrong PIN
            // leaves four.
            Assert.Equal(new[] { "口令错误,还可以尝试4次", "Err:Custom51550" }, result["Error"].ToObject<string[]>());
        }
    }
}
