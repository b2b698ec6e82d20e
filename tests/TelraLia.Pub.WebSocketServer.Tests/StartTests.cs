using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using TelraLia.Pub.Utils.cache;
using TelraLia.Pub.WebSocketServer.main;
using TelraLia.Tests;
using Xunit;

namespace TelraLia.Pub.WebSocketServer.Tests
{
    /// <summary>Starts the real program (Program.Main with -d) in this process, on the ports of conf/Setting.xml.</summary>
    public class ProgramFixture
    {
        public readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;

        private readonly int logStart;

        public ProgramFixture()
        {
            logStart = Log().Length;
            var main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            var t = new Thread(() => main.Invoke(null, new object[] { new[] { " -D " } })) { IsBackground = true };
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            WaitForLog("ws服务启动成功!", 60);
            WaitForLog("wss服务启动成功!", 30);
            Pid = File.ReadAllLines(Path.Combine(BaseDir, "pid", "WebSocketServer.pid"))[0];
        }

        public string Pid;

        public string Log()
        {
            var dir = Path.Combine(BaseDir, "Log", "WebSocket");
            var all = Directory.Exists(dir) ? string.Concat(Directory.GetFiles(dir).OrderBy(f => f).Select(f => File.ReadAllText(f))) : "";
            return all.Substring(Math.Min(logStart, all.Length));
        }

        public bool WaitForLog(string text, int seconds)
        {
            for (var i = 0; i < seconds * 4; i++)
            {
                if (Log().Contains(text))
                {
                    return true;
                }
                Thread.Sleep(250);
            }
            return false;
        }
    }

    [Collection("server")]
    public class StartTests : IClassFixture<ProgramFixture>
    {
        private readonly ProgramFixture program;

        public StartTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void StartShowsVersionServesBothPortsAndWritesPid()
        {
            var log = program.Log();
            Assert.Contains("组件版本:非正常安装版.", log);
            Assert.Contains("ws服务启动成功!", log);
            Assert.Contains("wss服务启动成功!", log);
            Assert.Equal(System.Diagnostics.Process.GetCurrentProcess().Id.ToString(), program.Pid);
            using (var client = WsClient.Connect(61232))
            {
                Assert.Equal("open", (string)client.Next()["_method"]);
            }
        }

        [Fact]
        public void DebugSwitchSetsDebugMode()
        {
            Assert.True(FormStaticCache.Debug);
        }

        [Fact]
        public void TakenPortLeadsToCheckProcesses()
        {
            var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono",
                "\"" + Path.Combine(program.BaseDir, "TelraLia.Pub.WebSocketServer.exe") + "\"") { UseShellExecute = false });
            try
            {
                Assert.True(program.WaitForLog("获取配置CheckMainProcesses=TelraLia.Pub.WebSocketServer", 60));
            }
            finally
            {
                if (!p.HasExited)
                {
                    p.Kill();
                }
            }
        }
    }
}
