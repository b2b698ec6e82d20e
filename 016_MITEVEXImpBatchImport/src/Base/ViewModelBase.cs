using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Practices.Prism.Regions;

namespace MITEVEX.Imp.BatchImport.Base
{
    /// <summary>
    /// Base of the module's menu and navigation view models, which only navigate.
    /// </summary>
    public class ViewModelBase : BindableBase
    {
        protected IRegionManager _regionManager;

        public ViewModelBase()
        {
        }
    }
}
