/*
 * Gives the navigation pane its commands. Each command sends the main region to one of the
 * module's views, identified by that view's full type name, and adds a ViewState=Review query
 * parameter.
 */
using MITEVEX.Imp.BatchImport.Base;
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using MITEVEX.Imp.BatchImport.Views;

namespace MITEVEX.Imp.BatchImport.ViewModels {
    [Export]
    public class NavigationViewModel : ViewModelBase    {   
        [ImportingConstructor]
        public NavigationViewModel(IRegionManager regionManager) {
            this._regionManager = regionManager;
        }  

        /// <summary>
        /// Every read of this property builds a new DelegateCommand. Bindings normally read it
        /// once, so this causes no repeated navigation.
        /// </summary>
        public ICommand TaskMonitoringComm {
            get {
                return new DelegateCommand(() => {
                    UriQuery param = new UriQuery() { 
                            {"ViewState","Review"}
                    };
                    // The target name resolves to, for example,
                    // "MITEVEX.Imp.BatchImport.Views.TaskMonitoring?ViewState=Review". This works
                    // because the view is exported with no contract name, and MEF's default
                    // contract name is the full type name.
                    _regionManager.RequestNavigate("MainRegion", new Uri(typeof(TaskMonitoring).ToString() + param.ToString(), UriKind.Relative));
                });
            }
        }

        public ICommand UserSettingComm {
            get {
                return new DelegateCommand(() => {
                    UriQuery param = new UriQuery() { 
                            {"ViewState","Review"}
                    };
                    // Uses the same naming scheme as above, with the UserSetting view as the
                    // target.
                    _regionManager.RequestNavigate("MainRegion", new Uri(typeof(UserSetting).ToString() + param.ToString(), UriKind.Relative));
                });
            }
        }
        
    }
}
