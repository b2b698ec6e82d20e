using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Practices.Prism.Regions;

namespace MITEVEX.Imp.BatchImport.Base
{
    /// <summary>
    /// Base of the module's screen view models: navigating to the view runs init, navigating away
    /// runs exit; RaisePropertyChanged notifies the bindings.
    /// </summary>
    public class ViewModelMain : BindableBase, INavigationAware
    {
        protected IRegionManager _regionManager;

        protected virtual void init()
        {
        }

        protected virtual void exit()
        {
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        public virtual bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
            init();
        }

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
            exit();
        }
    }
}
