/*
 * Loads the navigation pane. Its NavigationViewModel is created directly with the injected region
 * manager, so each pane gets its own instance.
 */
using Microsoft.Practices.Prism.MefExtensions;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using MITEVEX.Imp.BatchImport.Base;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
namespace MITEVEX.Imp.BatchImport.Views {
    [Export]
    public partial class Navigation : UserControl {

        [ImportingConstructor]
        public Navigation(IRegionManager regionManager) {
            InitializeComponent();
            this.DataContext = new ViewModels.NavigationViewModel(regionManager);
        }
    }
}
