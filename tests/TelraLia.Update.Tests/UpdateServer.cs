using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using ESBasic.Serialization;
using TelraLia.Pub.AutoUpdate.Core;

namespace TelraLia.Tests
{
    /// <summary>The update server: a static file server on 127.0.0.1 (python3 -m http.server) serving a temp folder.</summary>
    public sealed class UpdateServer : IDisposable
    {
        /// <summary>
        /// The trailing separator lets Put append file names directly.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "upd-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        private readonly Process process;

        public UpdateServer(string url)
        {
            Directory.CreateDirectory(Dir);
            // The server listens on the port of the update URL the client is given.
            int port = new Uri(url).Port;
            process = Process.Start(new ProcessStartInfo("python3", "-m http.server " + port + " --bind 127.0.0.1 --directory \"" + Dir + "\"") { UseShellExecute = false });
            // Connects every 100 ms, up to 100 tries (10 s), until python3 accepts connections.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("update server did not start");
        }

        public void Put(string name, string text)
        {
            File.WriteAllText(Dir + name, text);
        }

        /// <summary>A manifest entry for a file in dir, as 006 makes it (size and Base64 MD5).</summary>
        public static FileUnit Unit(string dir, string file)
        {
            // Size and version are taken from the file as it is on disk now, so write the file
            // before calling this.
            return new FileUnit { FileRelativePath = file, FileSize = (int)new FileInfo(dir + file).Length, Version = FileUnitUtil.getFileVersion(dir, file) };
        }

        public static void Manifest(string path, long clientVersion, params FileUnit[] files)
        {
            var config = new UpdateConfig { ClientVersion = clientVersion };
            foreach (var f in files)
            {
                config.FileList.Add(f);
            }
            ((AgileConfiguration)config).Save(path);
        }

        public void Dispose()
        {
            // Waits for exit after Kill so the folder is no longer served when it is deleted.
            process.Kill();
            process.WaitForExit();
            Directory.Delete(Dir, true);
        }
    }
}
