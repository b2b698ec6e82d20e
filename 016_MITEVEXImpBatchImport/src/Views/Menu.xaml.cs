/*
 * Defines the module's menu item view. MEF builds it with the region manager, which is stored in a
 * private field.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

namespace MITEVEX.Imp.BatchImport.Views {
    /// <summary>
    /// Interaction logic for Menu.xaml
    /// </summary>
    [Export]
    public partial class Menu : MenuItem {
        private IRegionManager _regionManager;

        [ImportingConstructor]
        public Menu(IRegionManager regionManager) {
            InitializeComponent();
            this._regionManager = regionManager;
        }
    }
}
