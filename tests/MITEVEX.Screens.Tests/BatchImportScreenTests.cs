using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.SW.Event;
using MITEVEX.Imp.BatchImport.ViewModels;
using MITEVEX.Imp.Common.Event;
using Xunit;

namespace MITEVEX.Screens.Tests
{
    // The rules of 016's task monitoring and user setting screens (their dialogs need WPF, so the
    // private steps behind them are called directly).
    public class BatchImportScreenTests
    {
        private static readonly string[] Boxes = { "OutBox", "InBox", "SentBox", "FailBox", "TempBox" };

        private static UserSettingViewModel UserSetting()
        {
            // Calling Ensure runs the static constructor of Services, so the service locator is
            // set before the view model is built.
            Services.Ensure();
            return new UserSettingViewModel(null);
        }

        private static object Call(object target, string method, params object[] args)
        {
            // Reaches private instance methods only. Reflection copies an out or ref value back
            // into the args array, which is why tests read args[1] after the call.
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        [Fact]
        public void JobEventsUpdateTheProgressOfTheirJob()
        {
            Services.Ensure();
            JobWrapper send = new TaskMonitoringViewModel(null).JobsWithKey["Send-DEC"];
            var changed = new List<string>();
            send.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            var numEvent = EventAggregatorRepository.EventAggregator.GetEvent<SendOrRopNumEvent>();

            numEvent.Publish(new SendOrRopNumData { UniqueKey = "Send-DEC", SendOrRopTotalNum = 4, SendOrRopNum = 1 });
            // 1 of 4 sent gives 1 * 100 / 4 = 25.
            Assert.Equal(25, send.ProcessNum);
            Assert.Contains("ProcessNum", changed);

            // A total of 0 must give 0 rather than a divide-by-zero error.
            numEvent.Publish(new SendOrRopNumData { UniqueKey = "Send-DEC", SendOrRopTotalNum = 0, SendOrRopNum = 0 });
            Assert.Equal(0, send.ProcessNum);
        }

        [Fact]
        public void EveryRootMustBeSetAndDistinct()
        {
            UserSettingViewModel vm = UserSetting();
            List<FormSettingWrapper> forms = vm.FormSettings.Values.ToList();
            string root = Path.Combine(Path.GetTempPath(), "screens-root");
            // The second slot starts null and holds the message the method hands back through its
            // second parameter.
            var args = new object[] { forms, null };

            forms[0].RootDirectory = "";
            Assert.False((bool)Call(vm, "CheckFolderValidate", args));
            Assert.Equal("系统不允许保存空目录", args[1]);

            // Every root is now set but all are the same, so only the distinct rule can fail.
            forms.ForEach(f => f.RootDirectory = root);
            Assert.False((bool)Call(vm, "CheckFolderValidate", args));
            Assert.Equal("系统不允许将不同的配置险，配置到相同的目录", args[1]);
        }

        [Fact]
        public void SavedRootsGetTheirFiveBoxes()
        {
            UserSettingViewModel vm = UserSetting();
            // A fresh folder per run, so the boxes found below can only come from
            // CreateAllFolders.
            string root = Path.Combine(Path.GetTempPath(), "screens-" + Guid.NewGuid().ToString("N"));
            foreach (FormSettingWrapper form in vm.FormSettings.Values)
            {
                form.RootDirectory = Path.Combine(root, form.SystemId);
                Assert.Equal(Path.Combine(root, form.SystemId), form.RootDirectory);
            }
            var args = new object[] { vm.FormSettings.Values.ToList(), null };
            Assert.True((bool)Call(vm, "CheckFolderValidate", args));

            Call(vm, "CreateAllFolders");

            foreach (string systemId in vm.FormSettings.Keys)
            {
                Assert.All(Boxes, box => Assert.True(Directory.Exists(Path.Combine(root, systemId, box))));
            }
            // This cleanup is skipped if an assert above fails.
            Directory.Delete(root, true);
        }
    }
}
