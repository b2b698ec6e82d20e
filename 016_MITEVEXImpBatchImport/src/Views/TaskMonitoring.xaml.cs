/*
 * Loads the task monitoring view. Its data context comes from the service locator, so the job
 * wrappers and their running state belong to whichever TaskMonitoringViewModel instance the
 * container supplies.
 */
using Microsoft.Practices.Prism.MefExtensions;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using System.Windows.Media.Animation;
using Microsoft.Practices.ServiceLocation;
using MITEVEX.Imp.BatchImport.ViewModels;

namespace MITEVEX.Imp.BatchImport.Views {
    /// <summary>
    /// Interaction logic for TaskMonitoring.xaml
    /// </summary>
    [Export]
    public partial class TaskMonitoring : UserControl {

        [ImportingConstructor]
        public TaskMonitoring(IRegionManager regionManager) {
            InitializeComponent();
            // Resolving the view model runs its constructor on first creation, which sets up the
            // jobs and subscribes to events.
            this.DataContext = ServiceLocator.Current.GetInstance<TaskMonitoringViewModel>();
        }
    }
}
