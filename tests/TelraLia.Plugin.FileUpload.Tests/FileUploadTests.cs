using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using TelraLia.Plugin.FileUpload.form;
using TelraLia.Pub.Utils.cache;
using TelraLia.Tests;
using Xunit;

namespace TelraLia.Plugin.FileUpload.Tests
{
    /// <summary>
    /// The file-upload plug-in through the local component (a real WebSocket client, HandlerSetting.xml
    /// key "fileupload_") against the running upload server stand-in.
    /// </summary>
    public class FileUploadTests : IClassFixture<SwServerFixture>, IDisposable
    {
        private const int Big = 4 * 1024 * 1024 + 1000;

        private readonly SwServerFixture server;

        private readonly string dir = Path.Combine(Path.GetTempPath(), "fileupload-" + Guid.NewGuid().ToString("N"));

        public FileUploadTests(SwServerFixture server)
        {
            this.server = server;
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string LocalFile(string name, int size, int seed)
        {
            var bytes = new byte[size];
            new Random(seed).NextBytes(bytes);
            var path = Path.Combine(dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static string Sha1(byte[] bytes)
        {
            using (var sha1 = SHA1.Create())
            {
                return BitConverter.ToString(sha1.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();
            }
        }

        private static string Stored(string name)
        {
            return Path.Combine(SwServerFixture.DataDir, "upload", "testsys", name);
        }

        private static Dictionary<string, object> FileArg(string path, string name)
        {
            return new Dictionary<string, object> { { "filePath", path }, { "fileName", name } };
        }

        private Dictionary<string, object> Args(params object[] files)
        {
            return new Dictionary<string, object>
            {
                { "filesInfo", files }, { "cookies", "JSESSIONID=test" }, { "uploadurl", server.UploadUrl },
                { "assono", "A0001" }, { "sysname", "testsys" }, { "sync", "Y" },
            };
        }

        private static JObject Upload(Dictionary<string, object> args)
        {
            return (JObject)LocalComponent.Call("fileupload_FileBatchUpload", args)["_args"];
        }

        [Fact]
        public void GetVersionsNamesThePlugin()
        {
            var reply = LocalComponent.Call("fileupload_GetVersions")["_args"];

            Assert.True((bool)reply["Result"]);
            Assert.Equal("TelraLia.Plugin.FileUpload.dll", (string)reply["Data"][0]["ModuleName"]);
            Assert.Equal(typeof(FileUploadPlugin).Assembly.GetName().Version.ToString(), (string)reply["Data"][0]["AssemblyVer"]);
        }

        [Fact]
        public void UnknownMethodIsErr60005()
        {
            var reply = LocalComponent.Call("fileupload_NoSuchMethod")["_args"];

            Assert.False((bool)reply["Result"]);
            Assert.Equal(new[] { "未知的数据处理方法:NoSuchMethod", "Err:Base60005" }, reply["Error"].Select(e => (string)e));
        }

        [Fact]
        public void BatchUploadSendsBothFilesWhole()
        {
            var small = LocalFile("small.txt", 3000, 1);
            var big = LocalFile("big.bin", Big, 2);
            var hashes = new[] { Sha1(File.ReadAllBytes(small)), Sha1(File.ReadAllBytes(big)) };
            var names = new[] { "batch-" + Guid.NewGuid().ToString("N") + ".txt", "batch-" + Guid.NewGuid().ToString("N") + ".bin" };

            var reply = Upload(Args(FileArg(small, names[0]), FileArg(big, names[1])));

            Assert.True((bool)reply["Result"], reply.ToString());
            var files = reply["Data"][0]["filesInfo"];
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal("4", (string)files[i]["status"]);
                Assert.Equal("上传成功", (string)files[i]["uploadFileInfo"]);
                Assert.Equal(names[i], (string)files[i]["uploadFileName"]);
                Assert.Equal(hashes[i], Sha1(File.ReadAllBytes(Stored(names[i]))));
            }
            Assert.False(File.Exists(big)); // delLocalFile defaults to Y
            var form = (FileUploadForm)FormStaticCache.GetForm("FileBatchUpload");
            Assert.True(form.Visible);
            Assert.Contains(form.fileFinishedBindingSource.Cast<object>(), f => ((entity.FileUploadEntity)f).fileName == names[1]);
        }

        [Fact]
        public void FilesWithoutATargetNameEachGetTheirOwnStoredName()
        {
            var first = LocalFile("first.txt", 100, 7);
            var second = LocalFile("second.txt", 200, 8);
            var stored = new[] { Sha1(File.ReadAllBytes(first)) + ".txt", Sha1(File.ReadAllBytes(second)) + ".txt" };
            var args = Args(FileArg(first, ""), FileArg(second, ""));
            args["sync"] = "N";

            var reply = Upload(args);

            Assert.True((bool)reply["Result"], reply.ToString());
            Assert.Equal(stored, reply["Data"][0]["filesInfo"].Select(f => (string)f["uploadFileName"]));
            Assert.All(stored, name => Assert.True(File.Exists(Stored(name))));
        }

        [Fact]
        public void InterruptedUploadResumesFromTheServersOffset()
        {
            var path = LocalFile("resume.bin", Big, 3);
            var bytes = File.ReadAllBytes(path);
            var hash = Sha1(bytes);
            var name = "resume-" + Guid.NewGuid().ToString("N") + ".bin";
            const int half = 2 * 1024 * 1024;
            using (var tcp = new TcpClient("127.0.0.1", server.Port))
            {
                var head = "POST /upload/uploadApi?fn=1001 HTTP/1.1\r\nHost: 127.0.0.1\r\nfn: 1001\r\nfilename: " + name
                    + "\r\nhash: " + hash + "\r\nreplace: Y\r\nsysname: testsys\r\ndatasize: " + Big + "\r\nfilesize: " + Big
                    + "\r\noffset: 0\r\nContent-Length: " + Big + "\r\n\r\n";
                var stream = tcp.GetStream();
                stream.Write(Encoding.ASCII.GetBytes(head), 0, head.Length);
                stream.Write(bytes, 0, half);
            }
            server.WaitForLine(l => l.Contains("filename=" + name + " offset=0") && l.Contains("-> 004"));

            var reply = Upload(Args(FileArg(path, name)));

            Assert.True((bool)reply["Result"], reply.ToString());
            Assert.Equal("上传成功", (string)reply["Data"][0]["filesInfo"][0]["uploadFileInfo"]);
            server.WaitForLine(l => l.Contains("filename=" + name + " offset=" + half + " datasize=" + (Big - half)) && l.Contains("-> 000"));
            Assert.Equal(hash, Sha1(File.ReadAllBytes(Stored(name))));
        }

        [Fact]
        public void EmptyFilesInfoIsErr50000()
        {
            var reply = Upload(Args());

            Assert.False((bool)reply["Result"]);
            Assert.Equal(new[] { "filesInfo不能为空!", "Err:Base50000" }, reply["Error"].Select(e => (string)e));
        }

        [Fact]
        public void MissingRequiredArgIsErr50000()
        {
            var args = Args(FileArg(LocalFile("a.txt", 10, 4), "a.txt"));
            args.Remove("uploadurl");

            var reply = Upload(args);

            Assert.False((bool)reply["Result"]);
            Assert.Equal("Err:Base50000", (string)reply["Error"][1]);
            Assert.Contains("uploadurl", (string)reply["Error"][0]);
        }

        [Fact]
        public void MissingLocalFileFailsOnlyThatFile()
        {
            var name = "other-" + Guid.NewGuid().ToString("N") + ".txt";
            var missing = Path.Combine(dir, "missing.txt");

            var reply = Upload(Args(FileArg(missing, "missing.txt"), FileArg(LocalFile("other.txt", 100, 5), name)));

            Assert.False((bool)reply["Result"]);
            Assert.Equal("批量上传接口执行出错.", (string)reply["Error"][0]);
            Assert.Equal("Err:Base60002", (string)reply["Error"][1]);
            var files = reply["Error"][2]["filesInfo"];
            Assert.Equal("-4", (string)files[0]["status"]);
            Assert.Equal("文件不存在:" + missing, (string)files[0]["uploadFileInfo"]);
            Assert.Equal("上传成功", (string)files[1]["uploadFileInfo"]);
            Assert.True(File.Exists(Stored(name)));
        }

        [Fact]
        public void ServerRetcodeOtherThan000FailsTheFile()
        {
            var reply = Upload(Args(FileArg(LocalFile("b.txt", 10, 6), "../escape.txt")));

            Assert.False((bool)reply["Result"]);
            Assert.Equal("Err:Base60002", (string)reply["Error"][1]);
            var file = reply["Error"][2]["filesInfo"][0];
            Assert.Equal("-4", (string)file["status"]);
            Assert.Equal("失败:文件服务器返回信息:非法的系统名或文件名:testsys/../escape.txt", (string)file["uploadFileInfo"]);
        }
    }
}
