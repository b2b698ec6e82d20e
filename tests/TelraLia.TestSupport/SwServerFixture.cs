using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace TelraLia.Tests
{
    /// <summary>
    /// The business and upload server stand-in SwServer.exe (copied beside the tests) started as a process
    /// on a free loopback port; its console lines are kept. Its data folder, data\ beside the tests, is
    /// started fresh.
    /// </summary>
    public sealed class SwServerFixture : IDisposable
    {
        private readonly Process process;

        public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();

        public readonly int Port = LocalComponent.FreePort();

        public string UploadUrl
        {
            get { return "http://127.0.0.1:" + Port + "/upload/uploadApi?fn=1001"; }
        }

        public static string DataDir
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"); }
        }

        public SwServerFixture()
        {
            // Deleted so each run starts with an empty data folder.
            if (Directory.Exists(DataDir))
            {
                Directory.Delete(DataDir, true);
            }
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SwServer.exe");
            // The Mono.Runtime type exists only under Mono. There the exe is run through mono.
            bool mono = Type.GetType("Mono.Runtime") != null;
            process = new Process();
            // The port is the only program argument.
            process.StartInfo = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + Port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Null Data marks the end of the stream and is not kept.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) Lines.Enqueue(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) Lines.Enqueue(e.Data); };
            process.Start();
            // Asynchronous reading can begin only after Start.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // The constructor blocks until the server is listening, or throws after 20 s.
            WaitForLine(l => l.Contains("listening on"));
        }

        public string WaitForLine(Func<string, bool> match, int timeoutMs = 20000)
        {
            var until = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < until)
            {
                // All lines kept so far are searched, so a line logged before the call also
                // matches. The earliest match is returned.
                var line = Lines.FirstOrDefault(match);
                if (line != null)
                {
                    return line;
                }
                Thread.Sleep(50);
            }
            // The message lists every line received, to show what the server did log.
            throw new TimeoutException("SwServer did not log the line; it logged:\n" + string.Join("\n", Lines));
        }

        /// <summary>
        /// Points the client's settings beside the tests at this server (Config\Routing.xml, module SW)
        /// and at the in-process local component (Config\Transactions.xml, SW.WSS.Local).
        /// </summary>
        public void PointClientHere()
        {
            // Single throws unless exactly one matching element exists. The files are saved in
            // place and keep the change after the run.
            SetConfig("Routing.xml", x => x.Descendants("Item").Single(i => (string)i.Attribute("Name") == "Port").SetAttributeValue("Value", Port));
            SetConfig("Transactions.xml", x => x.Descendants("Transaction").Single(t => (string)t.Attribute("Id") == "SW.WSS.Local")
                .Descendants("Par").Single(p => (string)p.Attribute("Name") == "BaseAddress").SetAttributeValue("Value", "ws://127.0.0.1:" + LocalComponent.Port));
        }

        private static void SetConfig(string file, Action<XDocument> change)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", file);
            var doc = XDocument.Load(path);
            change(doc);
            doc.Save(path);
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            // Waits up to 5 s so the process has ended before it is disposed.
            process.WaitForExit(5000);
            process.Dispose();
        }
    }
}
