// Stand-in for Prism 4 Microsoft.Practices.Prism.MefExtensions.MefBootstrapper: builds the MEF
// container, the service locator, the region adapters and the shell, then starts the modules.
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;
using CommonServiceLocator;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;

namespace Microsoft.Practices.Prism.MefExtensions
{
    public abstract class MefBootstrapper
    {
        public ILoggerFacade Logger { get; protected set; }

        public AggregateCatalog AggregateCatalog { get; protected set; }

        public CompositionContainer Container { get; protected set; }

        public DependencyObject Shell { get; protected set; }

        public void Run()
        {
            Run(true);
        }

        /// <summary>
        /// runWithDefaultConfiguration is ignored and no module catalog is made, unlike Prism's
        /// MefBootstrapper; nor is the region manager set on the shell.
        /// </summary>
        public virtual void Run(bool runWithDefaultConfiguration)
        {
            Logger = CreateLogger();
            Logger.Log("Bootstrapper sequence started", Category.Debug, Priority.Low);
            AggregateCatalog = CreateAggregateCatalog();
            ConfigureAggregateCatalog();
            Container = CreateContainer();
            ConfigureContainer();
            ConfigureServiceLocator();
            ConfigureRegionAdapterMappings();
            Shell = CreateShell();
            if (Shell != null)
            {
                InitializeShell();
            }
            InitializeModules();
            Logger.Log("Bootstrapper sequence completed", Category.Debug, Priority.Low);
        }

        protected virtual ILoggerFacade CreateLogger()
        {
            return new TextLogger();
        }

        protected virtual AggregateCatalog CreateAggregateCatalog()
        {
            return new AggregateCatalog();
        }

        /// <summary>Adds the Prism stand-in's own parts (module manager, region manager, adapters).</summary>
        protected virtual void ConfigureAggregateCatalog()
        {
            AggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(MefModuleManager).Assembly));
            AggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(MefBootstrapper).Assembly));
        }

        protected virtual CompositionContainer CreateContainer()
        {
            return new CompositionContainer(AggregateCatalog);
        }

        /// <summary>Exports the logger and the catalog to the parts.</summary>
        protected virtual void ConfigureContainer()
        {
            Container.ComposeExportedValue<ILoggerFacade>(Logger);
            Container.ComposeExportedValue(AggregateCatalog);
        }

        protected virtual void ConfigureServiceLocator()
        {
            var locator = new MefServiceLocatorAdapter(Container);
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        /// <summary>ContentControl and ItemsControl adapters; override to add more (call base).</summary>
        protected virtual RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            var mappings = Container.GetExportedValue<RegionAdapterMappings>();
            // Prism also maps Selector; here a Selector falls to the ItemsControl adapter through
            // its base type.
            mappings.RegisterMapping(typeof(ContentControl), Container.GetExportedValue<ContentControlRegionAdapter>());
            mappings.RegisterMapping(typeof(ItemsControl), Container.GetExportedValue<ItemsControlRegionAdapter>());
            return mappings;
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell()
        {
        }

        protected virtual void InitializeModules()
        {
            Container.GetExportedValue<IModuleManager>().Run();
        }
    }
}
