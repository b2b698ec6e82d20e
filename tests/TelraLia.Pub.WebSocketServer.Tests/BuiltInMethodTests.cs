using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using TelraLia.Tests;
using Xunit;

namespace TelraLia.Pub.WebSocketServer.Tests
{
    /// <summary>
    /// The "server" collection keeps these tests from running in parallel with others that use the
    /// same component.
    /// </summary>
    [Collection("server")]
    public class BuiltInMethodTests
    {
        private static string Error(Newtonsoft.Json.Linq.JObject reply)
        {
            return string.Join("|", reply["_args"]["Error"]);
        }

        [Fact]
        public void OpenGreetingThenEchoReturnsTheMessageUnchanged()
        {
            using (var client = WsClient.Connect(LocalComponent.Port))
            {
                // The server sends the open greeting first, before any call.
                var open = client.Next();
                Assert.Equal("open", (string)open["_method"]);
                Assert.True((bool)open["_args"]["Result"]);
                Assert.Equal("握手成功", (string)open["_args"]["Data"][0]["infos"][0]);
                // A value outside int range checks that echo keeps 64-bit numbers intact.
                var echo = client.Call("echo", new Dictionary<string, object> { { "n", -12345678901 } });
                Assert.Equal(-12345678901, (long)echo["args"]["n"]);
            }
        }

        [Fact]
        public void LogWritesTheClientLog()
        {
            using (var client = WsClient.Connect(LocalComponent.Port))
            {
                client.Next();
                // Sent raw with no wait. The echo round trip after it lets the log be handled
                // before the files are read.
                client.SendMessage("{\"_id\":1,\"_method\":\"log\",\"args\":\"client-log-marker\"}");
                Assert.Equal("echo", (string)client.Call("echo")["_method"]);
            }
            var dir = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Log", "ClientLog");
            Assert.Contains("client-log-marker", string.Concat(System.Array.ConvertAll(Directory.GetFiles(dir), File.ReadAllText)));
        }

        [Fact]
        public void VerAnswersFromTheRegistry()
        {
            // Without the registry value, ver fails with Base60006.
            Assert.Contains("Err:Base60006", Error(LocalComponent.Call("ver")));
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Renlera\TelraLia"))
            {
                key.SetValue("InstallerVer", "2.1.0");
            }
            try
            {
                Assert.Equal("2.1.0", (string)LocalComponent.Call("ver")["_args"]["Data"][0]["Ver"]);
            }
            finally
            {
                // Removed in finally so that a later run starts without the value.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Renlera\TelraLia");
            }
        }

        [Fact]
        public void GetFilePathFindsOnlyFilesUnderTheProgramFolder()
        {
            var found = LocalComponent.Call("getfilepath", new Dictionary<string, object> { { "file", "HandlerSetting.xml" } });
            Assert.True(File.Exists((string)found["_args"]["Data"][0]));
            // A path that leaves the program folder is refused, even though that file exists.
            var outside = LocalComponent.Call("getfilepath", new Dictionary<string, object> { { "file", "../HandlerSetting.xml" } });
            Assert.Contains("Err:Base60001", Error(outside));
            var noFile = LocalComponent.Call("getfilepath", new Dictionary<string, object>());
            Assert.Contains("Err:Base50000", Error(noFile));
            // Calling with no args at all gives the same error as a missing file argument.
            Assert.Contains("Err:Base50000", Error(LocalComponent.Call("getfilepath")));
        }

        [Fact]
        public void UnknownMethodAndBadJsonAreRefused()
        {
            var unknown = LocalComponent.Call("nosuchmethod");
            Assert.Contains("Err:Base60005", Error(unknown));
            using (var client = WsClient.Connect(LocalComponent.Port))
            {
                client.Next();
                client.SendMessage("{not json");
                var reply = client.Next();
                // Malformed JSON is answered under the method name "postdata".
                Assert.Equal("postdata", (string)reply["_method"]);
                Assert.Contains("Err:Base30200", Error(reply));
            }
        }
    }
}
