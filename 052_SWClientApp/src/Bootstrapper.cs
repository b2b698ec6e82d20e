using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.MefExtensions;
using Microsoft.Practices.Prism.Regions;
using SW.Module.Core.SimpleShell;

namespace SW.ClientApp
{
    /// <summary>
    /// MEF容器取客户端目录和其下Modules目录的全部程序集 (Prism本身也在客户端目录);
    /// 另外导出容器本身, ToolBarTray区域用ToolBarTrayRegionAdaptor, 主窗体是Shell.
    /// 模块按依赖顺序初始化 (MefBootstrapper.InitializeModules).
    /// </summary>
    public class Bootstrapper : MefBootstrapper
    {
        protected override void ConfigureAggregateCatalog()
        {
            string clientFolder = AppDomain.CurrentDomain.BaseDirectory;
            // DirectoryCatalog throws if the folder does not exist, so the Modules folder must be
            // present even when empty.
            AggregateCatalog.Catalogs.Add(new DirectoryCatalog(clientFolder));
            AggregateCatalog.Catalogs.Add(new DirectoryCatalog(Path.Combine(clientFolder, "Modules")));
        }

        protected override void ConfigureContainer()
        {
            base.ConfigureContainer();
            // Runs after the base call, once Container exists. It lets parts import the container
            // itself.
            Container.ComposeExportedValue(Container);
        }

        protected override RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            RegionAdapterMappings mappings = base.ConfigureRegionAdapterMappings();
            // Some assembly in the catalogs must export RegionAdapterBase<ToolBarTray>, or
            // GetExportedValue throws here.
            mappings.RegisterMapping(typeof(ToolBarTray), Container.GetExportedValue<RegionAdapterBase<ToolBarTray>>());
            return mappings;
        }

        protected override DependencyObject CreateShell()
        {
            return Container.GetExportedValue<Shell>();
        }

        protected override void InitializeShell()
        {
            // Shell comes from CreateShell; the cast fails unless that export is a Window.
            Application.Current.MainWindow = (Window)Shell;
            Application.Current.MainWindow.Show();
        }
    }
}
