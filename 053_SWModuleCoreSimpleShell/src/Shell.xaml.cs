using System.ComponentModel.Composition;
using System.Windows;
using SW.Module.Core.SimpleShell.ViewModels;

namespace SW.Module.Core.SimpleShell
{
    /// <summary>
    /// 主窗体: 工具栏(ToolbarRegion), 导航(NavigationRegion), 主页面(MainRegion), 状态栏(StatusRegion)
    /// 和覆盖在上面的消息层(MessageLayerRegion). 标题和背景图来自ShellViewModel.
    /// </summary>
    [Export]
    public partial class Shell : Window
    {
        /// <summary>
        /// MEF builds the window and passes in the shared ShellViewModel, the same instance
        /// SimpleShellWindows changes.
        /// </summary>
        [ImportingConstructor]
        public Shell(ShellViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
