/*
 * Supplies the toolbar's binding source. It takes the shared IViewCommands through constructor
 * injection and exposes it as a change-notifying property. While constructing, it maps named
 * shortcut keys to six of its commands.
 */
using Microsoft.Practices.Prism.Mvvm;


using System.ComponentModel.Composition;
using MITEVEX.Interface;

namespace MITEVEX.Module.Core.ViewModels
{
    [Export]
    public class DefaultViewToolbarViewModel : BindableBase
    {
        [Import("ShortcutKeyHelper", typeof(IShortcutKey))]
        private IShortcutKey _shortcutKey;

        private IViewCommands _ViewCommands;
        [ImportingConstructor]
        public DefaultViewToolbarViewModel(IViewCommands viewCommands)
        {
            this.ViewCommands = viewCommands;

            //快捷键处理
            if (_shortcutKey == null)
            {
                // MEF fills field imports only after the constructor returns, so the field is
                // still unset here. It is fetched through ServiceLocator under the same contract
                // name.
                _shortcutKey = Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<IShortcutKey>("ShortcutKeyHelper");
            }

            _shortcutKey.SetShortcutKey_Form("New", viewCommands.NewCommand);
            _shortcutKey.SetShortcutKey_Form("Save", viewCommands.SaveCommand);
            _shortcutKey.SetShortcutKey_Form("Print", viewCommands.PrintCommand);
            // The Report key triggers SubmitCommand, while Copy and Delete get no shortcut.
            _shortcutKey.SetShortcutKey_Form("Report", viewCommands.SubmitCommand);
            _shortcutKey.SetShortcutKey_Form("Upload", viewCommands.UploadCommand);
            _shortcutKey.SetShortcutKey_Form("Attached", viewCommands.AttachedCommand);
        }

        /// <summary>
        /// 视图命令接口
        /// </summary>
        public IViewCommands ViewCommands
        {
            get { return _ViewCommands; }
            // SetProperty raises PropertyChanged only when the reference changes.
            set { SetProperty(ref _ViewCommands , value); }
        }
    }
}
