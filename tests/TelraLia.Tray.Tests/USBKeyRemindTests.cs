using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using TelraLia.Pub.WebSocketServer.main;
using TelraLia.Pub.WebSocketServer.usbdevice;
using Xunit;

namespace TelraLia.Tray.Tests
{
    public class USBKeyRemindTests
    {
        // The reminder opened as USBDeviceHandler opens it for a matching key: "好的" alone writes
        // nothing; with "不再提示" it writes the lock file, and with that file Start() does nothing.
        [Fact]
        public void DontRemindWritesTheLockFileThatStopsTheReminder()
        {
            // %LOCALAPPDATA% points at a temporary folder, so the user's own lock file is untouched.
            string localAppData = Path.Combine(Path.GetTempPath(), "tray-" + Guid.NewGuid().ToString("N"));
            string oldLocalAppData = Environment.GetEnvironmentVariable("LOCALAPPDATA");
            Environment.SetEnvironmentVariable("LOCALAPPDATA", localAppData);
            try
            {
                // Under Mono the WMI watchers throw; the code's own catch logs it and Start returns.
                USBDeviceHandler.Start();
                string lockFile = Path.Combine(localAppData, "WSS", "UserSetting", "USBSettings.lock");

                ShowReminder(lockFile, false);
                Assert.False(File.Exists(lockFile));
                ShowReminder(lockFile, true);
                Assert.True(File.Exists(lockFile));

                string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "USBDevice", DateTime.Now.ToString("yyyyMMdd") + ".log");
                long before = File.Exists(log) ? new FileInfo(log).Length : 0;
                USBDeviceHandler.Start();
                Assert.Equal(before, File.Exists(log) ? new FileInfo(log).Length : 0);
            }
            finally
            {
                Environment.SetEnvironmentVariable("LOCALAPPDATA", oldLocalAppData);
                if (Directory.Exists(localAppData))
                {
                    Directory.Delete(localAppData, true);
                }
            }
        }

        private static void ShowReminder(string lockFile, bool dontRemind)
        {
            bool shown = false;
            var ui = new Thread(() =>
            {
                using (var remind = new USBKeyRemind())
                {
                    remind.Shown += (s, e) => remind.BeginInvoke((MethodInvoker)delegate
                    {
                        shown = true;
                        ((CheckBox)remind.Controls["ckb_DontRemind"]).Checked = dontRemind;
                        ((Button)remind.Controls["btn_Confirm"]).PerformClick();
                    });
                    remind.Show(USBDeviceHandler.usbWatcher, lockFile);
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(30000), "the reminder did not close");
            Assert.True(shown);
        }
    }
}
