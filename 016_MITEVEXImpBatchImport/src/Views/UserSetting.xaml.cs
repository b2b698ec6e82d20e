/*
 * Loads the user settings view. Its data context comes from the service locator, and the view
 * model's constructor loads the current job configuration for editing.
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

namespace MITEVEX.Imp.BatchImport.Views
{
    /// <summary>
    /// UserSetting.xaml 的交互逻辑
    /// </summary>
    [Export]
    public partial class UserSetting : UserControl
    {
        [ImportingConstructor]
        public UserSetting(IRegionManager regionManager)
        {
            InitializeComponent();
            // Resolving the view model reads the saved configuration when its constructor runs.
            this.DataContext = ServiceLocator.Current.GetInstance<UserSettingViewModel>();

        }
    }
}
