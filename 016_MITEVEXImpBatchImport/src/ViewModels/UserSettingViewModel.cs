/*
 * Backs the user settings screen. It loads the full job configuration, lets the view edit
 * retention days, the PIN and per-form settings keyed by system id, and saves after a confirmation
 * and a check that every form has its own non-empty root directory. After a successful save, it
 * creates each form's box folders on disk. A second command clears logs older than the retention
 * period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.MefExtensions;
using Microsoft.Practices.Prism.Modularity;
using MITEVEX.Imp.BatchImport.Base;
using Microsoft.Practices.Prism.Commands;
using System.Data;
using System.IO;
using Microsoft.Practices.ServiceLocation;
using System.Windows;
using System.Collections;
using System.Windows.Input;
using MITEVEX.Imp.IJobConfigService;
using Microsoft.SW.Common;
using MITEVEX.Interface;
using MITEVEX.Imp.IJobConfigService.Models;

namespace MITEVEX.Imp.BatchImport.ViewModels
{
    [Export]
    public class UserSettingViewModel : ViewModelMain
    {
        /// <summary>
        /// RetentionDays and UserPin read and write straight into this object, so those edits are
        /// included when it is passed to the save call.
        /// </summary>
        private SendConfig sendConfigInfo;
        private Dictionary<string, FormSettingWrapper> formSettings;
        private IJobConfigurationService jobConfigurationService = ServiceLocator.Current.GetInstance<IJobConfigurationService>();

        
        public int RetentionDays
        {
            get
            {
                return sendConfigInfo.RetentionDays;
            }
            set
            {
                sendConfigInfo.RetentionDays = value;
                RaisePropertyChanged("RetentionDays");
            }
        }
        public string UserPin
        {
            get
            {
                return sendConfigInfo.UserPin;
            }
            set
            {
                sendConfigInfo.UserPin = value;
                RaisePropertyChanged("UserPin");
            }
        }
        public Dictionary<string, FormSettingWrapper> FormSettings
        {
            get { return formSettings; }
            set
            {
                formSettings = value;
                RaisePropertyChanged("FormSettings");
            }
        }
        public ICommand SaveConfigCmd { get; set; }
        public ICommand ClearLog { get; set; }
        [ImportingConstructor]
        public UserSettingViewModel(IRegionManager regionManager)
        {
            this._regionManager = regionManager;
            sendConfigInfo = jobConfigurationService.GetAllJobConfigurations();
          
            // ToDictionary throws if two form settings share a SystemId.
            FormSettings = sendConfigInfo.FormSettings.Select(p=>new FormSettingWrapper(p)).ToDictionary(p=>p.SystemId);

            SaveConfigCmd = new DelegateCommand(() =>
            {
                var result = MessageBox.Show("确定提交并保存吗？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    // The check runs on a list of the form settings, while the save call below
                    // takes sendConfigInfo.
                    List<FormSettingWrapper> convertFormSettings = formSettings.Values.ToList();
                    string msg = string.Empty;
                    if (!CheckFolderValidate(convertFormSettings, out msg))
                    {
                        MessageBox.Show(msg, "错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    try
                    {
                        // The configuration is saved before the folders are created. If folder
                        // creation fails, the configuration is already stored, even though the
                        // error message is shown and the success message is skipped.
                        jobConfigurationService.SaveAllJobConfigurations(sendConfigInfo);
                        CreateAllFolders();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    MessageBox.Show("修改配置成功！", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            });
            ClearLog = new DelegateCommand(() =>
            {
                var result = MessageBox.Show("确定清理日志吗？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    // Uses the RetentionDays value currently in memory, including any edit not yet
                    // saved.
                    ServiceLocator.Current.GetInstance<ILogger>().LogClear(RetentionDays);
                    MessageBox.Show("清理日志成功！", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            });
        }

        /// <summary>
        /// Creates the out, in, sent, fail and temp folders for every form. Empty paths are
        /// skipped.
        /// </summary>
        private void CreateAllFolders()
        {
            foreach (var setting in sendConfigInfo.FormSettings)
            {
                CheckAndCreateFolder(setting.OutBox);
                CheckAndCreateFolder(setting.InBox);
                CheckAndCreateFolder(setting.SentBox);
                CheckAndCreateFolder(setting.FailBox);
                CheckAndCreateFolder(setting.TempBox);
            }
        }
        private void CheckAndCreateFolder(string folder)
        {
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                // CreateDirectory also creates any missing parent directories.
                Directory.CreateDirectory(folder);
            }
        }

        /// <summary>
        /// Returns false with a message for an empty or null list, a form with an empty root
        /// directory, or a root directory already used by an earlier form. Otherwise it returns
        /// true with an empty message.
        /// </summary>
        private bool CheckFolderValidate(IList<FormSettingWrapper> formSettings, out string msg)
        {
            msg = string.Empty;
            if (formSettings == null || formSettings.Count == 0)
            {
                msg = "没有配置项";
                return false;
            }
            // HashSet<string> compares strings exactly and case-sensitively, so "D:\Data" and
            // "D:\Data\" count as different directories.
            var dictionary = new HashSet<string>();
            foreach (var item in formSettings)
            {
                if (string.IsNullOrEmpty(item.RootDirectory))
                {
                    msg = "系统不允许保存空目录";
                    return false;
                }
                if (dictionary.Contains(item.RootDirectory))
                {
                    msg = "系统不允许将不同的配置险，配置到相同的目录";
                    return false;
                }
                dictionary.Add(item.RootDirectory);
            }
            return true;

        }
    }
}
