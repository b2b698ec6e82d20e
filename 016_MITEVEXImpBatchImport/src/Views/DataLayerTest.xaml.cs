/*
 * Loads the DataLayerTest view and takes its data context from the service locator. Whether the
 * view model is shared or new is therefore decided by how DataLayerTestViewModel is exported.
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
    [Export]
    public partial class DataLayerTest : UserControl {

        public DataLayerTest() {
            InitializeComponent();
            this.DataContext = ServiceLocator.Current.GetInstance<DataLayerTestViewModel>();
        }
    }
}
