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
            // Only log text written after this point counts. Lines from earlier runs in the same
            // files cannot satisfy WaitForLog.
            logStart = Log().Length;
            // Main is non-public, so it is called through reflection.
            var main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            // The switch is passed padded and upper-case, and DebugSwitchSetsDebugMode expects
            // debug mode anyway. A background thread does not keep the test process alive, and
            // Windows Forms needs STA.
            var t = new Thread(() => main.Invoke(null, new object[] { new[] { " -D " } })) { IsBackground = true };
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            // The results are ignored here. StartShowsVersionServesBothPortsAndWritesPid asserts
            // the same lines.
            WaitForLog("ws服务启动成功!", 60);
            WaitForLog("wss服务启动成功!", 30);
            Pid = File.ReadAllLines(Path.Combine(BaseDir, "pid", "WebSocketServer.pid"))[0];
        }

        public string Pid;

        public string Log()
        {
            var dir = Path.Combine(BaseDir, "Log", "WebSocket");
            // Files are sorted by name so the concatenation order is stable. A missing folder
            // counts as an empty log.
            var all = Directory.Exists(dir) ? string.Concat(Directory.GetFiles(dir).OrderBy(f => f).Select(f => File.ReadAllText(f))) : "";
            // Math.Min keeps Substring from throwing if the log is shorter than at start.
            return all.Substring(Math.Min(logStart, all.Length));
        }

        public bool WaitForLog(string text, int seconds)
        {
            // Polls four times a second, so seconds * 4 tries of 250 ms.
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
            // The program runs inside the test process, so its pid file holds this process's id.
            Assert.Equal(System.Diagnostics.Process.GetCurrentProcess().Id.ToString(), program.Pid);
            // 61232 is the ws port in conf/Setting.xml.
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
        public void InfoShowsAndHidesTheWaitingPrompt()
        {
            // Single fails unless exactly one PopupWindow is open.
            var popup = System.Windows.Forms.Application.OpenForms.OfType<PopupWindow>().Single();
            using (var client = WsClient.Connect(61232))
            {
                client.Next();
                Assert.Equal("show", (string)client.Call("info", new { text = "正在签名,请稍候..." })["_args"]["Data"][0]["action"]);
                Assert.True(Until(() => popup.Visible && popup.Controls.OfType<System.Windows.Forms.Label>().Single().Text == "正在签名,请稍候..."));
                Assert.Equal("hide", (string)client.Call("info", new { action = "hide" })["_args"]["Data"][0]["action"]);
                Assert.True(Until(() => !popup.Visible));
            }
        }

        private static bool Until(Func<bool> condition)
        {
            // Waits up to 40 × 250 ms = 10 s, then checks the condition once more.
            for (var i = 0; i < 40 && !condition(); i++)
            {
                Thread.Sleep(250);
            }
            return condition();
        }

        [Fact]
        public void ExpiredBetaVersionOpensNoPortAndEnds()
        {
            // InstallerVer with "_beta", together with an install.log dated 40 days back, makes
            // the program report the beta as expired.
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Renlera\TelraLia"))
            {
                key.SetValue("InstallerVer", "3.2.0_beta");
            }
            try
            {
                // A separate copy in its own process and on its own ports, so the in-process
                // program of the fixture keeps running.
                using (var app = new ProgramCopy())
                {
                    File.WriteAllText(app.Dir + "install.log", "");
                    File.SetLastWriteTime(app.Dir + "install.log", DateTime.Now.AddDays(-40));
                    app.Start();
                    Assert.True(app.WaitForLog("测试版本,已经过期,无法继续使用", 60));
                    // the user answers the "测试过期" message box
                    for (var i = 0; i < 30 && !app.Process.WaitForExit(1000); i++)
                    {
                        // Presses Return once a second, for up to 30 tries, until the message box
                        // is answered and the process exits.
                        System.Diagnostics.Process.Start("xdotool", "key Return").WaitForExit();
                    }
                    Assert.True(app.Process.HasExited);
                    Assert.False(app.WaitForLog("服务启动成功!", 1));
                    // Nothing listens on the copy's ws port, so connecting is refused.
                    Assert.Throws<System.Net.Sockets.SocketException>(() => new System.Net.Sockets.TcpClient("127.0.0.1", app.WsPort));
                }
            }
            finally
            {
                // Runs even on failure, so the beta entry never leaks into other tests.
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\Renlera\TelraLia");
            }
        }

        [Fact]
        public void TakenPortLeadsToCheckProcesses()
        {
            // A second instance from the same folder while the fixture holds the ports. It writes
            // into the same Log folder, which the fixture reads.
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
