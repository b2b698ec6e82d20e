/*
 * Prism module, exported through MEF, that on initialization registers AppInitView with the region
 * named MainRegion so the view is created for that region. A failed view registration is logged
 * and not rethrown, so module initialization still completes.
 */
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.SW.Common.LoggerUtility;
using System;
using System.ComponentModel.Composition;

namespace MITEVEX.AppInit
{
    [ModuleExport("AppInitModule", typeof(AppInitModule))]
    public class AppInitModule : IModule
    {
        [Import]
        public IRegionManager TheRegionManager { private get; set; }

        public void Initialize()
        {
            try
            {
                TheRegionManager.RegisterViewWithRegion("MainRegion", typeof(AppInitView));
            }
            catch (ViewRegistrationException ex)
            {
                LogHelper.Log<AppInitModule>(ex.Message, LogCategory.Exception);
            }
        }
    }
}
