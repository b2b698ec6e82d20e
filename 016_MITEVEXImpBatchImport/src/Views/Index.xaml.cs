/*
 * Loads the module's Index view. Its data context is the container's single shared IndexViewModel,
 * so every Index instance binds to the same view model.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.ServiceLocation;
using MITEVEX.Imp.BatchImport.ViewModels;
using System.Windows.Controls;
namespace MITEVEX.Imp.BatchImport.Views
{
    /// <summary>
    /// Index.xaml 的交互逻辑
    /// </summary>
    [Export]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public partial class Index : UserControl
    {
        [ImportingConstructor]
        public Index()
        {
            InitializeComponent();
            this.DataContext = ServiceLocator.Current.GetInstance<IndexViewModel>();

        }
    }
}
