/*
 * Finds out whether a named folder under the application's Modules directory holds files, and
 * restarts the application by starting a new copy of its executable and then exiting this process.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;

namespace Microsoft.SW.Module
{
    public class ModuleUtility
    {
        public static bool IsModuleExists(string moduleName)
        {
            string modulePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Modules", moduleName);

            // Only files directly in the folder count, so a folder that holds only subfolders
            // gives false.
            return Directory.Exists(modulePath) && Directory.GetFiles(modulePath).Count() > 0;
        }

        public static void CloseAndStart()
        {
            Thread thread = new Thread(run);
            string path = Application.ExecutablePath;

            thread.Start(path);
            // Gives the thread 100 ms to start the new copy before Environment.Exit ends this
            // process.
            Thread.Sleep(100);
            Environment.Exit(0);
        }


        private static void run(object excutableFile)
        {
            Process process = new Process();
            process.StartInfo.FileName = excutableFile.ToString();
            process.Start();
        }
    }
}
