/*
 * Defines a Prism module that MEF discovers through its module export. The container fills the
 * region manager by import, and Initialize does no work when Prism loads the module.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.SW.StatusBar.ViewModel;
using Microsoft.SW.StatusBar.View;
using Microsoft.Practices.Prism.MefExtensions.Modularity;

namespace Microsoft.SW.StatusBar
{
    [ModuleExport(typeof (StatusBarModule))]
    public class StatusBarModule : IModule
    {
        [Import]
        public IRegionManager TheRegionManager
        {
            // With a private getter, only this class can read the injected region manager, while
            // MEF can still set it.
            private get;
            set;
        }
        public void Initialize()
        {
        }
    }
}
