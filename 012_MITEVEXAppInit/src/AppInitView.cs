/*
 * User control built by MEF with an AppInitViewModel injected as its data context; when it loads
 * it runs the start-flow command, which checks the client ID and then goes to the login page or
 * exits.
 */
using Microsoft.Practices.Prism.Mvvm;
using MITEVEX.AppInit.ViewModels;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

namespace MITEVEX.AppInit
{
    /// <summary>
    /// AppInitView.xaml 的交互逻辑
    /// </summary>
    [Export(typeof(AppInitView))]
    public partial class AppInitView : UserControl
    {
        [ImportingConstructor]
        public AppInitView(AppInitViewModel vm)
        {
            InitializeComponent();
            // UserControl_Loaded casts DataContext back to AppInitViewModel, so it must stay that
            // type.
            DataContext = vm;
        }

        /// <summary>
        /// 显示时开始初始化流程 (检查客户端ID, 然后转到登录页).
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ((AppInitViewModel)DataContext).InitStartFlowCommand.Execute();
        }
    }
}
