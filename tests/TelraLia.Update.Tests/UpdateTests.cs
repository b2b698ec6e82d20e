using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using TelraLia.Pub.AutoUpdate.Core;
using TelraLia.Pub.Config;
using TelraLia.Pub.WebSocketServer.update;
using Xunit;

namespace TelraLia.Tests
{
    /// <summary>
    /// update / fullupdate / the updater program against the update server named by conf\UserBundle.xml
    /// (127.0.0.1). One class, so the tests run one after another on that port.
    /// </summary>
    public class UpdateTests
    {
        private static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;

        private static readonly string Url = ConfigHelper.GetConfig(ConfigItem.UserBundle, "App/Update/UpdateUrlNew");

        [Fact]
        public void Update_SameClientVersion_AnswersUpToDate()
        {
            // Disposing the server frees the port for the next test.
            using (var server = new UpdateServer(Url))
            {
                // The same version 7 on both sides means nothing needs updating.
                UpdateServer.Manifest(UpdateConfig.ConfigPath, 7);
                UpdateServer.Manifest(server.Dir + "AutoUpdate.xml", 7);

                var reply = LocalComponent.Call("update");

                Assert.Equal("组件已是最新版!", (string)reply["_args"]["Data"][0]);
            }
        }

        [Fact]
        public void Update_ServerUnreachable_AnswersErrBase60020()
        {
            // The closer starts before the call so it is already polling when the error box opens.
            // It gives up after 600 × 100 ms = 60 s.
            var closer = new Thread(CloseErrorBox) { IsBackground = true };
            closer.Start();

            var reply = LocalComponent.Call("update");

            Assert.False((bool)reply["_args"]["Result"]);
            Assert.Equal("Err:Base60020", (string)reply["_args"]["Error"][1]);
        }

        [Fact]
        public void Update_UpdaterDownloadFails_AnswersSelfUpdateFailed()
        {
            using (var server = new UpdateServer(Url))
            {
                UpdateServer.Manifest(UpdateConfig.ConfigPath, 1);
                // The updater exe is listed but never Put on the server, so its download fails.
                UpdateServer.Manifest(server.Dir + "AutoUpdate.xml", 2,
                    new FileUnit { FileRelativePath = "TelraLia.Pub.AutoUpdate.Updater.exe", FileSize = 1, Version = "x" });

                var reply = LocalComponent.Call("update");

                Assert.Equal("自动更新程序自身升级失败,请稍后继续!", (string)reply["_args"]["Error"][0]);
                Assert.Equal("Err:Base60020", (string)reply["_args"]["Error"][1]);
            }
        }

        [Fact]
        public void NeedUpdate_CountsChangedRemovedAndAddedFiles()
        {
            Func<string, int, string, FileUnit> unit = (f, size, ver) => new FileUnit { FileRelativePath = f, FileSize = size, Version = ver };
            using (var server = new UpdateServer(Url))
            {
                UpdateServer.Manifest(UpdateConfig.ConfigPath, 1,
                    unit("same", 1, "a"), unit("size", 1, "a"), unit("version", 1, "a"), unit("removed", 1, "a"));
                UpdateServer.Manifest(server.Dir + "AutoUpdate.xml", 2,
                    unit("same", 1, "a"), unit("size", 2, "a"), unit("version", 1, "b"), unit("added", 1, "a"));

                List<string> list;
                int count = new Updater().needUpdate(out list);

                // The removed file counts toward the total but does not appear in the list. That
                // is why four changes give only three names.
                Assert.Equal(4, count);
                Assert.Equal(new[] { "size", "version", "added" }, list);
            }
        }

        [Fact]
        public void FullUpdate_StartsTheUpdaterProgram()
        {
            var log = Path.Combine(Base, "Log", "UpdateLog0.txt");
            // Deleting the log first means the wait below can only match text written by this run.
            File.Delete(log);

            var reply = LocalComponent.Call("fullupdate");

            Assert.Equal("更新程序启动成功.", (string)reply["_args"]["Data"][0]);
            // the updater (no server running) logs its failed manifest download and exits
            for (int i = 0; i < 600 && !(File.Exists(log) && File.ReadAllText(log).Contains("读取AutoUpdate.xml出错")); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Contains("读取AutoUpdate.xml出错", File.ReadAllText(log));
        }

        [Fact]
        public void Update_WithChanges_UpdaterAppliesFilesAndComponentRunsAgain()
        {
            using (var app = new ProgramCopy())
            {
                File.WriteAllText(app.Dir + "changed.txt", "old");
                File.WriteAllText(app.Dir + "removed.txt", "old");
                Directory.CreateDirectory(app.Dir + "docs");
                File.WriteAllText(app.Dir + "docs/old.txt", "old");
                // The old manifest lists removed.txt and docs\old.txt. The server manifest does
                // not, so both should be gone afterwards.
                UpdateServer.Manifest(app.Dir + "AutoUpdate.xml", 1, UpdateServer.Unit(app.Dir, "changed.txt"),
                    UpdateServer.Unit(app.Dir, "removed.txt"), UpdateServer.Unit(app.Dir, "docs\\old.txt"));
                using (var server = new UpdateServer(Url))
                {
                    server.Put("changed.txt", "new");
                    server.Put("added.txt", "added");
                    UpdateServer.Manifest(server.Dir + "AutoUpdate.xml", 2, UpdateServer.Unit(server.Dir, "changed.txt"), UpdateServer.Unit(server.Dir, "added.txt"));
                    app.Start();

                    using (var client = Retry(() => WsClient.Connect(app.WsPort)))
                    {
                        client.Next();
                        client.SendMessage("{\"_id\":1,\"_method\":\"update\"}");
                        // The component is expected to exit after the update request. A later
                        // connection then reaches the instance that runs again.
                        Assert.True(app.Process.WaitForExit(60000));
                    }

                    var reply = Retry(() =>
                    {
                        using (var client = WsClient.Connect(app.WsPort))
                        {
                            client.Next(5000);
                            // A successful lookup of added.txt shows the new file arrived.
                            return client.Call("getfilepath", new { file = "added.txt" }, 5000);
                        }
                    });

                    Assert.True((bool)reply["_args"]["Result"]);
                    Assert.Equal("new", File.ReadAllText(app.Dir + "changed.txt"));
                    Assert.False(File.Exists(app.Dir + "removed.txt"));
                    Assert.False(File.Exists(app.Dir + "docs/old.txt"));
                }
            }
        }

        private static T Retry<T>(Func<T> action)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    return action();
                }
                catch (Exception) when (i < 60)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>Answers the component's "检查自动更新失败!" message box as a user would.</summary>
        private static void CloseErrorBox()
        {
            for (int i = 0; i < 600; i++)
            {
                // ToArray takes a snapshot so that closing a form cannot change the collection
                // being enumerated.
                foreach (var form in Application.OpenForms.Cast<Form>().ToArray().Where(f => f.Text.EndsWith("错误:")))
                {
                    // Close has to run on the form's own UI thread, so it is queued with
                    // BeginInvoke. Only the first matching box is closed.
                    form.BeginInvoke((MethodInvoker)form.Close);
                    return;
                }
                Thread.Sleep(100);
            }
        }
    }
}
