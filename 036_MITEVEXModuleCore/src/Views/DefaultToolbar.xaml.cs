using System.Windows;
using System.Windows.Controls;
using MITEVEX.Module.Core.ViewModels;

using System.ComponentModel.Composition;

namespace MITEVEX.Module.Core.Views
{
    /// <summary>
    /// DefaultToobar.xaml 的交互逻辑
    /// </summary>
    [Export("DefaultToolbar", typeof(ToolBar))]
    public partial class DefaultToolbar : ToolBar
    {
        /// <summary>
        /// Imports the constructor.
        /// </summary>
        /// <param name="vm">The VM.</param>
        [ImportingConstructor]
        public DefaultToolbar(DefaultToobarViewModel vm)
        {
            // InitializeComponent creates the named Favorites and FavoritesName elements, which
            // must exist before the view model's bindings apply.
            InitializeComponent();

            this.DataContext = vm;
        }
    }
}
