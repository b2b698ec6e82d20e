using System;
using System.Windows;

namespace SW.ClientApp
{
    /// <summary>
    /// 客户端程序: 启动时由Bootstrapper建立容器, 主窗体和各模块.
    /// </summary>
    public class App : Application
    {
        /// <summary>
        /// WPF needs the UI thread to be single-threaded apartment, or the window cannot be
        /// created.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            App app = new App();
            app.Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new Bootstrapper().Run();
        }
    }
}
