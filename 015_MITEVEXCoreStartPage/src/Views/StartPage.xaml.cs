/*
 * MEF exports this control under the contract name "StartPage", builds a new instance for each
 * import and passes in the view model, which becomes the data context. Each selection-changed
 * handler passes a named list control, not the selected item, to a matching command on that view
 * model.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using MITEVEX.Core.StartPage.ViewModels;

namespace MITEVEX.Core.StartPage.Views
{
    /// <summary>
    /// Interaction logic for StartPage.xaml
    /// </summary>
    [Export("StartPage")]
    [PartCreationPolicy(CreationPolicy.NonShared)]

    public partial class StartPage : UserControl
    {

        [ImportingConstructor]
        public StartPage(StartPageViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }

        /// <summary>
        /// The cast assumes DataContext still holds the injected view model; any other object there
        /// throws an InvalidCastException.
        /// </summary>
        private void Areaname_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((StartPageViewModel)DataContext).SelectAreaCommand.Execute(Areaname);
        }

        private void FavoriteList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((StartPageViewModel)DataContext).SelectFavoriteCommand.Execute(FavoriteList);
        }

        private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((StartPageViewModel)DataContext).SelectPluginCommand.Execute(listView);
        }
        
        
        

    }
}
