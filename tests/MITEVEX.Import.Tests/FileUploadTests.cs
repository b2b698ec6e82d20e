using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using Xunit;
using static MITEVEX.Import.Tests.ClientFixture;

namespace MITEVEX.Import.Tests
{
    /// <summary>020's upload of a large file whose first part the file server already holds.</summary>
    [Collection("client")]
    public class FileUploadTests
    {
        private readonly ClientFixture client;

        public FileUploadTests(ClientFixture client)
        {
            this.client = client;
        }

        [Fact]
        public void ResumedUploadSendsTheRestAfterTheServersOffset()
        {
            var bytes = new byte[5 * 1024 * 1024];
            // The fixed seed makes the data repeat from run to run.
            new Random(7).NextBytes(bytes);
            string folder = Path.Combine(Folder, "data", "uploadtest");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "big.pdf"), bytes);
            // Lowercase hex without dashes, the form the hash header carries.
            string hash = BitConverter.ToString(SHA1.Create().ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();

            // an earlier upload broke off after 3 MiB
            var request = (HttpWebRequest)WebRequest.Create(client.ServerUrl + "upload/uploadApi");
            request.Method = "POST";
            // Split('=') cuts at every '='; the header values here hold none.
            foreach (var header in new[] { "fn=1001", "filename=big.pdf", "hash=" + hash, "replace=Y", "sysname=DEC", "offset=0", "filesize=" + bytes.Length })
            {
                request.Headers.Add(header.Split('=')[0], header.Split('=')[1]);
            }
            using (var body = request.GetRequestStream())
            {
                // Only the first 3 MiB of the 5 MiB are sent; 2 MiB remain for the resumed upload.
                body.Write(bytes, 0, 3 * 1024 * 1024);
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                Assert.Equal("004", response.Headers["retcode"]);
            }

            var result = MITEVEX.Imp.FileUpload.FileUpload.Upload("DEC", "A001", folder, "big.pdf", "Y");

            Assert.True((bool)result["Result"], result.ToString());
            // The whole file must match, so the resumed part must land exactly after the server's
            // 3 MiB.
            Assert.True(bytes.SequenceEqual(File.ReadAllBytes(Path.Combine(Folder, "data", "upload", "DEC", "big.pdf"))));
        }
    }
}
