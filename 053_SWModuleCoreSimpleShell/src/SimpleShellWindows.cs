using System.ComponentModel.Composition;
using System.Dynamic;
using SW.Module.Core.SimpleShell.ViewModels;

namespace SW.Module.Core.SimpleShell
{
    /// <summary>
    /// 模块操作主窗体的入口 ("SimpleShellWindows"): 设置标题, 经ViewModel设置背景图.
    /// </summary>
    [Export("SimpleShellWindows", typeof(DynamicObject))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SimpleShellWindows : DynamicObject
    {
        /// <summary>
        /// Gets the same shared ShellViewModel as Shell, so a title set here shows in the main
        /// window.
        /// </summary>
        [ImportingConstructor]
        public SimpleShellWindows(ShellViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public ShellViewModel ViewModel { get; private set; }

        public void setWindowsTitle(string title)
        {
            ViewModel.Title = title;
        }
    }
}
