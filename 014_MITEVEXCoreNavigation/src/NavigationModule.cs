/*
 * Exports a Prism module through MEF, which injects the region manager into the constructor where
 * it is stored; the module's initialization does no work.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using Microsoft.Practices.Prism.Modularity;

namespace MITEVEX.Core.Navigation
{
    [ModuleExport(typeof(NavigationModule))]     
    public class NavigationModule : IModule
    {
        private IRegionManager _regionManager;

        [ImportingConstructor]
        public NavigationModule(IRegionManager regionManager)
        {
            _regionManager = regionManager;            
        }

        /// <summary>
        /// Prism calls this once the module loads; it registers nothing.
        /// </summary>
        public void Initialize()
        {
        }
    }
}
