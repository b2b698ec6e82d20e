using System.IO;
using MITEVEX.Imp.BatchImport.Base;
using MITEVEX.Imp.IJobConfigService.Models;

namespace MITEVEX.Imp.BatchImport.ViewModels
{
    /// <summary>
    /// One form's settings on the user-setting screen: its boxes are the folders OutBox, InBox,
    /// SentBox, FailBox and TempBox under one root directory, written into the wrapped setting.
    /// </summary>
    public class FormSettingWrapper : ViewModelMain
    {
        private readonly FormSetting formSetting;

        public FormSettingWrapper(FormSetting formSetting)
        {
            this.formSetting = formSetting;
        }

        public string SystemId
        {
            get { return formSetting.SystemId; }
        }

        /// <summary>
        /// The folder that holds the boxes (read from OutBox).
        /// </summary>
        public string RootDirectory
        {
            get { return string.IsNullOrEmpty(formSetting.OutBox) ? null : Path.GetDirectoryName(formSetting.OutBox); }
            set
            {
                formSetting.OutBox = Path.Combine(value, "OutBox");
                formSetting.InBox = Path.Combine(value, "InBox");
                formSetting.SentBox = Path.Combine(value, "SentBox");
                formSetting.FailBox = Path.Combine(value, "FailBox");
                formSetting.TempBox = Path.Combine(value, "TempBox");
                RaisePropertyChanged("RootDirectory");
            }
        }
    }
}
