/*
 * A Prism module discovered through MEF. Its initialization composes a new ShortcutKeyHelper into
 * the injected container as an IShortcutKey export, so unnamed imports of that contract resolved
 * from this container receive it. The region manager is only stored.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using MITEVEX.Interface;
using MITEVEX.Module.Core.Base;




namespace MITEVEX.Module.Core
{
    [ModuleExport(typeof(ShortcutKeyModuleModule))]
    public class ShortcutKeyModuleModule : IModule
    {
        IRegionManager _regionManager;
        CompositionContainer _Container;

        [ImportingConstructor]
        public ShortcutKeyModuleModule(IRegionManager regionManager, CompositionContainer container)
        {
            _regionManager = regionManager; 
            this._Container = container;
        }


        public void Initialize()
        {
            // Composing the value adds it to the container directly, so this instance is separate
            // from the shared one MEF creates for the helper's named export.
            AttributedModelServices.ComposeExportedValue<IShortcutKey>(_Container , new ShortcutKeyHelper());     
        }

    }
}
