using System.Diagnostics;
using Microsoft.Win32;
using Xunit;
using ServerProgram = TelraLia.Pub.WebSocketServer.main.Program;

namespace TelraLia.Tray.Tests
{
    public class UrlProtocolTests
    {
        // Under Mono the registry is Mono's own store; the running process's main module is the
        // runtime itself (on Windows, the server exe).
        [Fact]
        public void RegWritesTheCommandAndUnRegRemovesIt()
        {
            ServerProgram.Reg();
            using (RegistryKey root = Registry.ClassesRoot.OpenSubKey("norlatec"))
            using (RegistryKey command = Registry.ClassesRoot.OpenSubKey(@"norlatec\shell\open\command"))
            {
                Assert.Equal("", root.GetValue("URL Protocol"));
                Assert.Equal("\"" + Process.GetCurrentProcess().MainModule.FileName + "\" \"%1\"", command.GetValue(""));
            }

            ServerProgram.UnReg();
            Assert.Null(Registry.ClassesRoot.OpenSubKey("norlatec"));
        }
    }
}
