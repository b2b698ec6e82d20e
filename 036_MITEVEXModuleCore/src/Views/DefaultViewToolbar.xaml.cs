/*
 * Code-behind for a MEF-exported toolbar that takes its view model through constructor injection.
 * It makes the view model the DataContext, so the XAML bindings resolve against the view model's
 * ViewCommands.
 */
using System.Windows;
using System.Windows.Controls;
using MITEVEX.Module.Core.ViewModels;

using System.ComponentModel.Composition;
using MITEVEX.Interface;
using MITEVEX.Module.Core.Views;

namespace MITEVEX.Module.Core.Views
{
    /// <summary>
    /// DefaultViewToolbar.xaml 的交互逻辑
    /// </summary>
    [Export("DefaultViewToolbar", typeof(ToolBar))]
    public partial class DefaultViewToolbar : ToolBar
    {
        /// <summary>
        /// Imports the constructor.
        /// </summary>
        /// <param name="vm">The VM.</param>
        [ImportingConstructor]
        public DefaultViewToolbar(DefaultViewToolbarViewModel vm)
        {
            InitializeComponent();

            this.DataContext = vm;
        }


    }
}
