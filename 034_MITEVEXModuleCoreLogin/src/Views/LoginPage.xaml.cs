using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Navigation;
using MITEVEX.Module.Core.Login.ViewModels;

namespace MITEVEX.Module.Core.Login.Views
{
    /// <summary>
    /// 登录页: WebBrowser打开登录地址(LoginViewModel.URL), 每次页面加载完成都交给LoginViewModel.
    /// 导航目标名"LoginPage".
    /// </summary>
    [Export("LoginPage")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class LoginPage : UserControl
    {
        /// <summary>
        /// NonShared: every resolve of LoginPage creates a new page with its own browser.
        /// </summary>
        [ImportingConstructor]
        public LoginPage(LoginViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }

        /// <summary>
        /// Fires after every page load, including the pages that follow submitting the form.
        /// </summary>
        private void webBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            ((LoginViewModel)DataContext).WebLoadCompletedCommand.Execute(webBrowser);
        }
    }
}
