using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace TelraLia.Tests
{
    /// <summary>
    /// A copy of the program folder beside the tests (files, conf\, cert\) in a temp folder, with free ws and
    /// wss ports in its conf\Setting.xml, started as its own process the way the README starts it.
    /// </summary>
    public sealed class ProgramCopy : IDisposable
    {
        /// <summary>
        /// The trailing separator lets file names be appended directly.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "app-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public readonly int WsPort = LocalComponent.FreePort();

        public readonly int WssPort;

        public Process Process;

        public ProgramCopy()
        {
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            // "" copies the top-level files. Missing folders are skipped, and subfolders are not
            // copied recursively.
            foreach (var dir in new[] { "", "conf", "cert" }.Where(d => Directory.Exists(baseDir + d)))
            {
                Directory.CreateDirectory(Dir + dir);
                foreach (var f in Directory.GetFiles(baseDir + dir))
                {
                    File.Copy(f, Path.Combine(Dir + dir, Path.GetFileName(f)));
                }
            }
            // Repeats until the two ports differ, because both are bound by one program.
            do
            {
                WssPort = LocalComponent.FreePort();
            } while (WssPort == WsPort);
            var setting = Dir + "conf/Setting.xml";
            // 61231 (wss) and 61232 (ws) are replaced as text wherever they occur in the file.
            File.WriteAllText(setting, File.ReadAllText(setting).Replace("61231", WssPort.ToString()).Replace("61232", WsPort.ToString()));
        }

        public void Start()
        {
            Process = Process.Start(new ProcessStartInfo("mono", "\"" + Dir + "TelraLia.Pub.WebSocketServer.exe\"") { UseShellExecute = false });
        }

        public bool WaitForLog(string text, int seconds)
        {
            var dir = Dir + "Log/WebSocket";
            for (var i = 0; i < seconds * 4; i++)
            {
                // Any log file containing the text counts. A missing log folder means not yet.
                if (Directory.Exists(dir) && Directory.GetFiles(dir).Any(f => File.ReadAllText(f).Contains(text)))
                {
                    return true;
                }
                Thread.Sleep(250);
            }
            return false;
        }

        public void Dispose()
        {
            if (Process != null && !Process.HasExited)
            {
                Process.Kill();
            }
            var pidFile = Dir + "pid/WebSocketServer.pid";
            // The program also records its own pid. If that differs from the started process, it
            // is killed too. A pid that has already exited throws ArgumentException, which is
            // ignored.
            var pid = File.Exists(pidFile) ? int.Parse(File.ReadAllLines(pidFile)[0]) : 0;
            if (pid != 0 && (Process == null || pid != Process.Id))
            {
                try
                {
                    Process.GetProcessById(pid).Kill();
                }
                catch (ArgumentException)
                {//already gone
                }
            }
            // Lets the killed processes exit before their folder is deleted.
            Thread.Sleep(500);
            Directory.Delete(Dir, true);
        }
    }
}
