/*
 * Dialog window built by MEF with an AreaSelectionViewModel as its data context; AppInitViewModel
 * shows it modally before reading a selected area.
 */
using MITEVEX.AppInit.ViewModels;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

namespace MITEVEX.AppInit
{
    /// <summary>
    /// AreaSelection.xaml 的交互逻辑
    /// </summary>
    [Export(typeof(AreaSelection))]
    public partial class AreaSelection : Window
    {
        [ImportingConstructor]
        public AreaSelection(AreaSelectionViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
