/*
 * Backs a toolbar with home, back, forward and favorite commands, using Prism region navigation
 * and MEF export. The back and forward commands move the MainRegion journal, then match the
 * current entry's text to a window title, which is set on a shell object resolved by name from the
 * service locator. Going home navigates MainRegion to StartPage, empties ToolbarRegion and
 * NavigationRegion, and resets the title. Favorite state is one marker in _favoriteValue:
 * OnNavigatedTo loads it from the "name" navigation parameter, SetFavoriteItem toggles it, and
 * both FavoriteName and FavoriteImageSource read it.
 */
#region 命名空间

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using MITEVEX.Core.StartPage.Models;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;

#endregion

namespace MITEVEX.Module.Core.ViewModels
{
    /// <summary>
    /// Exported so MEF can build it with the region manager; since IsNavigationTarget returns true,
    /// Prism reuses an existing instance in the region instead of creating another.
    /// </summary>
    [Export]
    public class DefaultToobarViewModel : BindableBase, INavigationAware
    {
        private IRegionManager _regionManager;
        /// <summary>
        /// "T" means favorited; any other value, including this initial empty string, shows as not
        /// favorited.
        /// </summary>
        private string _favoriteValue = string.Empty;

        #region 构造函数

        /// <summary>
        /// obj构造函数
        /// </summary>
        [ImportingConstructor]
        public DefaultToobarViewModel(IRegionManager regionManager)
        {
            _regionManager = regionManager;
            // Looks up MainRegion once and discards it; Prism's region indexer throws when the
            // name is not registered, so construction fails at this point in that case.
            _ = _regionManager.Regions["MainRegion"];
            GoHomeCommand = new DelegateCommand(GoBackHomePage);
            FavoriteCommand = new DelegateCommand(SetFavoriteItem);
            GoBackCommand = new DelegateCommand(GoBack);
            // Only forward has a can-execute check; GoBack and GoForward both raise its change
            // notification after moving the journal, so the button state follows the journal.
            GoForwardCommand = new DelegateCommand(GoForward, CanGoForward);
        }
        #endregion

        #region 属性
        /// <summary>
        /// 收藏
        /// </summary>
        public string FavoriteName
        {
            get
            {
                // For example, "T" gives the favorited label, while "F" or the empty string gives
                // the plain one.
                return _favoriteValue == "T" ? "已收藏" : "收藏";
            }
            set
            {
                // The setter takes the raw marker, not the label, and notifies both properties
                // because both derive from _favoriteValue.
                _favoriteValue = value;
                OnPropertyChanged("FavoriteName");
                OnPropertyChanged("FavoriteImageSource");
            }
        }

        public string FavoriteImageSource
        {
            get
            {
                return _favoriteValue == "T" ? "/sw.Module.Core.Toolbar;component/images/favorites2.png" : "/sw.Module.Core.Toolbar;component/images/favorites1.png";
            }
        }

        /// <summary>
        /// Set in OnNavigatedTo from the plugin list; null when no plugin's name matches, and
        /// SetFavoriteItem then passes a null name through the null-conditional.
        /// </summary>
        public dynamic CurrentPlugin { get; set; }

        #endregion
        #region Command
        public DelegateCommand GoHomeCommand { get; set; }

        public DelegateCommand FavoriteCommand { get; set; }

        public DelegateCommand GoBackCommand { get; set; }

        public DelegateCommand GoForwardCommand { get; set; }
        #endregion
        #region 方法
        /// <summary>
        /// 返回主页
        /// </summary>
        private void GoBackHomePage()
        {
            //初始化地址
            this._regionManager.RequestNavigate("MainRegion", "StartPage");
            //清空菜单
            var region = _regionManager.Regions["ToolbarRegion"];
            // Removes views while enumerating a copy of Views, so removal does not disturb the
            // iteration.
            foreach (var view in region.Views.ToList())
            {
                region.Remove(view);
            }
            //清空导航
            var nav = _regionManager.Regions["NavigationRegion"];
            // Same copy-then-remove pattern as the toolbar region, applied to NavigationRegion.
            foreach (var view in nav.Views.ToList())
            {
                nav.Remove(view);
            }
            // The members are bound at runtime through dynamic, so a missing setWindowsTitle
            // surfaces only when this line runs.
            dynamic _windows = ServiceLocator.Current.GetInstance<System.Dynamic.DynamicObject>("SimpleShellWindows");
            _windows.setWindowsTitle("主页");
        }

        /// <summary>
        /// 收藏菜单
        /// </summary>
        private void SetFavoriteItem()
        {
            dynamic favoritesData = ServiceLocator.Current.GetInstance<System.Dynamic.DynamicObject>("Data_StartPage");
            // setFavorites returns success as a bool; the marker flips only on success, otherwise
            // a message box appears and the state stays as it was.
            if (_favoriteValue == "T")//由收藏变成未收藏
            {
                if (favoritesData.setFavorites(CurrentPlugin?.Name, false))
                {
                    FavoriteName = "F";
                }
                else
                {
                    MessageBox.Show("取消收藏插件失败", "提示");
                }
            }
            else
            {
                if (favoritesData.setFavorites(CurrentPlugin?.Name, true))
                {
                    FavoriteName = "T";
                }
                else
                {
                    MessageBox.Show("收藏插件失败", "提示");
                }
            }
        }

        /// <summary>
        /// 下一页
        /// </summary>
        private void GoForward()
        {
            var region = _regionManager.Regions["MainRegion"];
            region.NavigationService.Journal.GoForward();
            // The title is derived after the journal has moved, so it reflects the entry just
            // reached.
            SetTitle(region, region.NavigationService.Journal.CurrentEntry + "");
            GoForwardCommand.RaiseCanExecuteChanged();
        }
        private bool CanGoForward()
        {
            return _regionManager.Regions["MainRegion"].NavigationService.Journal.CanGoForward;
        }

        /// <summary>
        /// 后退
        /// </summary>
        private void GoBack()
        {
            var region = _regionManager.Regions["MainRegion"];
            region.NavigationService.Journal.GoBack();
            var title = region.NavigationService.Journal.CurrentEntry + "";
            SetTitle(region, title);
            GoForwardCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Reads the journal's current entry itself and compares its string form against known view
        /// URIs. Home entries call GoBackHomePage, which navigates to StartPage again and clears
        /// both side regions; unmatched entries leave the title unchanged.
        /// </summary>
        private void SetTitle(dynamic region, string currentEntry)
        {
            string title = region.NavigationService.Journal.CurrentEntry + "";

            dynamic _windows = null;
            switch (title)
            {
                // For example, going back to StartPage with ViewState=Review yields this label, so
                // the home reset runs.
                case "RegionNavigationJournalEntry:'StartPage?ViewState=Review'":
                case "RegionNavigationJournalEntry:'StartPage'":
                    GoBackHomePage(); break;
                case "RegionNavigationJournalEntry:'MITEVEX.Imp.BatchImport.Views.Index'":
                    _windows = ServiceLocator.Current.GetInstance<System.Dynamic.DynamicObject>("SimpleShellWindows");
                    _windows.setWindowsTitle("数据导入"); break;
                case "RegionNavigationJournalEntry:'MITEVEX.Biz.DeclareGoods.Views.index'":
                    _windows = ServiceLocator.Current.GetInstance<System.Dynamic.DynamicObject>("SimpleShellWindows");
                    _windows.setWindowsTitle("进出口货物申报"); break;
                case "RegionNavigationJournalEntry:'MITEVEX.Imp.BatchImport.Views.TaskMonitoring?ViewState=Review'":
                    _windows = ServiceLocator.Current.GetInstance<System.Dynamic.DynamicObject>("SimpleShellWindows");
                    _windows.setWindowsTitle("导入监控"); break;
                case "RegionNavigationJournalEntry:'MITEVEX.Imp.BatchImport.Views.UserSetting?ViewState=Review'":
                    _windows = ServiceLocator.Current.GetInstance<System.Dynamic.DynamicObject>("SimpleShellWindows");
                    _windows.setWindowsTitle("用户设置"); break;
                case "RegionNavigationJournalEntry:'MITEVEX.Biz.DeclareGoods.Views.ImportQuery?ViewState=Review'":
                    _windows = ServiceLocator.Current.GetInstance<System.Dynamic.DynamicObject>("SimpleShellWindows");
                    _windows.setWindowsTitle("数据查询"); break;
                case "RegionNavigationJournalEntry:'MITEVEX.Biz.DeclareGoods.Views.ExportDetails?ViewState=Review'":
                    _windows = ServiceLocator.Current.GetInstance<System.Dynamic.DynamicObject>("SimpleShellWindows");
                    _windows.setWindowsTitle("出口报关单"); break;
                case "RegionNavigationJournalEntry:'MITEVEX.Biz.DeclareGoods.Views.Details?ViewState=Review'":
                    _windows = ServiceLocator.Current.GetInstance<System.Dynamic.DynamicObject>("SimpleShellWindows");
                    _windows.setWindowsTitle("进口报关单"); break;
                default:
                    break;
            }
        }
        #endregion

        #region INavigationAware
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            dynamic favoritesData = ServiceLocator.Current.GetInstance<System.Dynamic.DynamicObject>("Data_StartPage");
            // The "name" parameter is used both to find CurrentPlugin and to ask whether that
            // plugin is a favorite.
            var _currentPlugins = navigationContext.Parameters["name"].ToString();
            // The null-conditionals only guard the data object and getData; the resulting list is
            // used as-is on the next line.
            List<Plugin> plugins = favoritesData?.getData()?.Plugin;
            // FirstOrDefault leaves CurrentPlugin null when no plugin has this exact name.
            CurrentPlugin = plugins.Where(f => f.Name.Equals(_currentPlugins)).FirstOrDefault();
            // The dynamic result is cast to bool, so the call must return a boolean at runtime.
            if ((bool)favoritesData.isFavorites(_currentPlugins))
            {
                FavoriteName = "T";
            }
            else
            {
                FavoriteName = "F";
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse this instance for every navigation request to the
            // view.
            return true;
        }

        /// <summary>
        /// Nothing is saved when leaving, because OnNavigatedTo rebuilds the plugin and favorite
        /// state each time.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
        #endregion
    }
}
