/*
 * Serves the start page: it exposes plugin, favorite and area lists plus commands to the view, and
 * switches Prism regions when a tile is chosen. Plugin and favorite lists are read from the
 * "Data_StartPage" dynamic store by getPluginData and getFavoriteData, both on a DataRefreshEvent
 * and on each navigation to the page after a successful login. On the first such navigation, a
 * continuation then fetches the area's plugins and the user's favorites from the terminal service,
 * rewrites both lists, pushes them back into the store and republishes them. Opening a plugin
 * first makes sure its module is loaded into the shared MEF catalog, then navigates and sets the
 * window title.
 */
namespace MITEVEX.Core.StartPage.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Dynamic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.Mvvm;
    using Microsoft.Practices.Prism.Regions;
    using Microsoft.Practices.ServiceLocation;
    using Microsoft.SW.Common.ClickOnce;
    using Microsoft.SW.Common.Define;
    using Microsoft.SW.Common.Hardware.Models;
    using Microsoft.SW.Common.LoggerUtility;
    using Microsoft.SW.Common.Models;
    using Microsoft.SW.Event;
    using Microsoft.SW.Event.StartPage;
    using Microsoft.SW.ModuleUpdate;
    using Microsoft.SW.Module;
    using MITEVEX.Core.StartPage.Models;
    using SW.ITerminalSerivces;

    /// <summary>
    /// Exported to MEF with its constructor imported, so the property and field imports below are
    /// filled in only after the constructor has run.
    /// </summary>
    [Export]
    public class StartPageViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// Region manager used for every navigation request made here.
        /// </summary>
        private IRegionManager _regionManager;

        [Import("User_UserInfo", typeof(DynamicObject))]
        public DynamicObject User_Info { get; set; }

        [Import("TerminalService", typeof(ITerminalService))]
        public ITerminalService TerminalService { get; set; }

        [Import("DataLayer", typeof(DynamicObject))]
        public DynamicObject DataLayer { get; set; }

        private List<Plugin> pluginData;
        private List<Plugin> _FavoriteData;
        private ObservableCollection<BaseDataItem> _areaData;

        private BaseDataItem selectedArea;

        /// <summary>
        /// Set on the first InitializeData call so the remote refresh is chained only once per
        /// instance.
        /// </summary>
        bool isInitialized = false;

        /// <summary>
        /// Shared catalog into which plugin module folders are added; its Parts are also scanned to
        /// tell whether a plugin is already loaded.
        /// </summary>
        [Import]
        private AggregateCatalog _AggregateCatalog;

        [Import("Data_StartPage", typeof(DynamicObject))]
        private DynamicObject _pageData;

        [ImportingConstructor]
        public StartPageViewModel(IRegionManager regionManager)
        {
            this._regionManager = regionManager;
            // The imported field is still unset during construction, so it is fetched by the same
            // contract name from the service locator.
            if (null == this._pageData)
            {
                this._pageData = ServiceLocator.Current.GetInstance<DynamicObject>("Data_StartPage");
            }

            this.ShowUserInfoCommand = new DelegateCommand(this.ShowUserInformation);

            this.SelectAreaCommand = new DelegateCommand<ComboBox>(this.SelectArea);

            this.SelectFavoriteCommand = new DelegateCommand<ListView>(this.OpenFavoritePage);

            this.SelectPluginCommand = new DelegateCommand<ListView>(this.OpenPluginPage);

            // Guarded subscription, so a second call on the same instance does not add a duplicate
            // handler.
            InitializeRefreshStartPageEvent();

            ((dynamic)ServiceLocator.Current.GetInstance<DynamicObject>("SimpleShellWindows")).setWindowsTitle("主页");


            // The SelectedArea setter calls Equals on its value, so it needs a non-null item;
            // getInitdArea always returns one, though its name and value may be null.
            this.SelectedArea = getInitdArea();
        }

        /// <summary>
        /// The setter ignores the value and only raises change notification, making bindings
        /// re-read the name from the user info object.
        /// </summary>
        public string UserDisplayName { get { return ((dynamic)User_Info).getShowName(); } set { OnPropertyChanged("UserDisplayName"); } }

        public DelegateCommand ShowUserInfoCommand { get; set; }

        public DelegateCommand<ComboBox> SelectAreaCommand { get; set; }

        public DelegateCommand<ListView> SelectFavoriteCommand { get; set; }

        public DelegateCommand<ListView> SelectPluginCommand { get; set; }

        private void ShowUserInformation()
        {
            // Shows the user information view in the message layer region.
            this._regionManager.RequestNavigate("MessageLayerRegion", new Uri("User_Info", UriKind.Relative));
        }

        private void SelectArea(ComboBox comboBox)
        {
            // Resets the shell window title after an area is picked in the combo box.
            object value = comboBox.SelectedValue;
            dynamic dataLayer = ServiceLocator.Current.GetInstance<DynamicObject>("DataLayer");

            DynamicObject shell = ServiceLocator.Current.GetInstance<DynamicObject>("SimpleShellWindows");
            var clientInformation = dataLayer.ClientInformation;
            ((dynamic)shell).setWindowsTitle("主页");
        }

        private void OpenFavoritePage(ListView listview)
        {
            // An index of -1 means nothing is selected, which is also the state set below after
            // opening the plugin.
            if (listview.SelectedIndex < 0) return;

            Plugin plugin = (Plugin)listview.SelectedItem; 
            LoadAndNavigate(plugin);
            // Clearing the selection lets the same tile be chosen again as a new selection.
            listview.SelectedIndex = -1;
        }

        private void OpenPluginPage(ListView listview)
        {
            if (listview.SelectedIndex < 0) return;

            // Same flow as favorites, for the full plugin list.
            Plugin plugin = (Plugin)listview.SelectedItem;
            LoadAndNavigate(plugin);
            listview.SelectedIndex = -1;
        }

        public List<Plugin> PluginData
        {
            get { return pluginData; }
            set
            {
                pluginData = value;
                OnPropertyChanged("PluginData");
            }
        }

        public List<Plugin> FavoriteData
        {
            get { return _FavoriteData; }
            set
            {
                _FavoriteData = value;
                OnPropertyChanged("FavoriteData");
            }

        }

        public ObservableCollection<BaseDataItem> AreaData
        {
            get
            {
                // While no list has been assigned and the login flag is "1", a new collection is
                // built from the terminal service's areas on each read; otherwise the stored
                // value, possibly null, is returned.
                if (null == _areaData && ((dynamic)_pageData)?.UserInfo?.resultFlag == "1")
                {
                    ObservableCollection<BaseDataItem> _result = new ObservableCollection<BaseDataItem>();
                    List<Microsoft.SW.Common.Hardware.Models.Area> areaList = ServiceLocator.Current.GetInstance<ITerminalService>("TerminalService").GetAreaList();
                    foreach (Microsoft.SW.Common.Hardware.Models.Area a in areaList)
                    {
                        // Each area maps to an item whose Name is AreaCName and whose Value is
                        // AreaCode.
                        _result.Add(new BaseDataItem() { Name = a.AreaCName, Value = a.AreaCode });
                    }
                    return _result;
                }
                return _areaData;
            }
            set
            {
                this._areaData = value;
                OnPropertyChanged("AreaData");
            }
        }

        public BaseDataItem SelectedArea
        {
            get
            {
                return selectedArea;
            }
            set
            {
                // Change notification is raised only when the new item differs from the current
                // one by Equals.
                if (!value.Equals(SelectedArea))
                {
                    this.selectedArea = value;
                    OnPropertyChanged("SelectedArea");
                }
            }
        }

        private dynamic getInitdArea()
        {
            // Null-conditional reads mean missing client or area information yields an item with
            // null Name and Value rather than an exception.
            dynamic client_info = ((dynamic)ServiceLocator.Current.GetInstance<DynamicObject>("DataLayer")).ClientInformation;
            return new BaseDataItem()
            {
                Name = client_info?.AreaInfo?.AreaCName,
                Value = client_info?.AreaInfo?.AreaCode
            };
        }

        private Area GetAreaInfo(string areaCode)
        {
            // Linear scan that returns the first area whose code matches exactly, or null when
            // none does.
            foreach (var a1 in TerminalService.GetAreaList())
            {
                if (a1.AreaCode == areaCode)
                    return a1;
            }
            return null;
        }

        private void LoadAndNavigate(Plugin plugin)
        {
            // Check module and download.
            string modulePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Modules");
            // For a base directory of C:\App\ and a plugin named Pay, the folder added is
            // C:\App\Modules\Pay, scanned for files matching sw*.dll.
            string moduleFolder = string.Empty;
            // False when the plugin is already in the catalog or its download failed; in both
            // cases no catalog is added, yet navigation below still runs.
            bool download = CheckAndDownloadModule(modulePath, plugin);
            try
            {
                if (download)
                {
                    moduleFolder = Path.Combine(modulePath, plugin.Name);
                    // Load Module
                    this._AggregateCatalog.Catalogs.Add(new DirectoryCatalog(moduleFolder, "sw*.dll"));
                }
            }
            catch (System.Exception ex)
            {
                // Catalog errors, such as a missing module folder, are logged and do not stop
                // navigation.
                LogHelper.Log<StartPageViewModel>(ex.Message, LogCategory.Error);
            }

            // Navigation and the title change happen only when both region name and URL are
            // non-blank.
            if (!string.IsNullOrWhiteSpace(plugin.RegionName) && !string.IsNullOrWhiteSpace(plugin.RegionURL))
            {
                this._regionManager.RequestNavigate(plugin.RegionName, new Uri(plugin.RegionURL, UriKind.Relative));

                ((dynamic)ServiceLocator.Current.GetInstance<DynamicObject>("SimpleShellWindows")).setWindowsTitle(plugin.Title);
            }
        }

        /// <summary>
        /// Returns true when the plugin's folder should be added to the catalog: not yet loaded,
        /// and either not running under ClickOnce, already present locally, or downloaded
        /// successfully.
        /// </summary>
        private bool CheckAndDownloadModule(string moduleFolderBase, Plugin plugin)
        {
            // Download module.
            string moduleName = plugin.Name;
            // The "already loaded" test looks for the plugin name as a whole segment of each
            // part's dotted name, so "Pay" is not taken as loaded when only "PayRoll" is.
            int num = this._AggregateCatalog.Parts.Where(p => p.ToString().Split('.').Contains(plugin.Name)).Count();
            // A plugin found among the loaded parts needs neither download nor a new catalog.
            if (num > 0)
                return false;

            ModuleUpdateWindow moduleUpdate = new ModuleUpdateWindow(moduleName, GlobalDefine.ClickonceApplicationUri);
            // The download dialog is shown only under ClickOnce when the module is absent locally;
            // the window object is built in every case.
            if (AppInstallHelper.IsClickOnceAppRun && !ModuleUtility.IsModuleExists(moduleName))
            {
                moduleUpdate.ShowDialog();
                if (!moduleUpdate.IsUpdateSuccess)
                {
                    // Shows the failure description with the module name in the caption; the
                    // caller then adds no catalog.
                    MessageBox.Show(moduleUpdate.FailureDescription, "下载插件[" + moduleName + "]失败！", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }

            return true;
        }

        public List<Plugin> getPluginData()
        {
            // Reads plugins and settings from the page data store, in the shape written back by
            // SetPlugins.
            dynamic data = ((dynamic)this._pageData).getData();

            List<Plugin> Plugins = new List<Plugin>();
            foreach (dynamic p in data.Plugin)
            {
                // Every plugin first gets the first setting's color; the "#a3d768" fallback
                // applies when that value is null.
                p.Background = data.Setting[0].Value  ?? "#a3d768";
                if (!string.IsNullOrWhiteSpace(p.RegionName) && !string.IsNullOrWhiteSpace(p.RegionURL))
                {
                    // Plugins with both a region name and a URL are recolored with the second
                    // setting's value, falling back the same way.
                    p.Background = data.Setting[1]?.Value ?? "#a3d768";
                }
                Plugins.Add(p);
            }

            return Plugins;
        }

        public List<Plugin> getFavoriteData()
        {
            dynamic data = ((dynamic)this._pageData).getData();

            List<Plugin> Plugins = new List<Plugin>();
            // Favorites are read from the nested FavoritePlugin collection and all take the second
            // setting's color with no fallback.
            foreach (dynamic p in data.FavoritePlugin.FavoritePlugin)
            {
                p.Background = data.Setting[1].Value;
                Plugins.Add(p);
            }

            return Plugins;
        }

        public void InitializeRefreshStartPageEvent()
        {
            // Contains checks whether this instance's handler is already subscribed.
            if (!EventAggregatorRepository.EventAggregator.GetEvent<DataRefreshEvent>().Contains(this.OnDataRefreshEvent))
            {
                SubscribeRefreshStartPageEvent();
            }
        }

        private void SubscribeRefreshStartPageEvent()
        {
            EventAggregatorRepository.EventAggregator.GetEvent<DataRefreshEvent>().Subscribe(this.OnDataRefreshEvent);
        }

        private void UnSubscribeRefreshStartPageEvent()
        {
            EventAggregatorRepository.EventAggregator.GetEvent<DataRefreshEvent>().Unsubscribe(this.OnDataRefreshEvent);
        }

        /// <summary>
        /// Rebuilds both lists from the page data store; the setters raise change notification for
        /// the view.
        /// </summary>
        public void OnDataRefreshEvent(DataRefreshData eventData)
        {
            this.PluginData = this.getPluginData();

            this.FavoriteData = this.getFavoriteData();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so the region reuses this instance for any navigation to the page.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            dynamic data = this._pageData;
            // Data is loaded only when the stored login result flag is "1".
            if (data?.UserInfo?.resultFlag == "1")
            {
                this.InitializeData();
            }
        }
        private void InitializeData()
        {
            // The local lists are reloaded on a task pool thread on every qualifying navigation.
            Task task = Task.Factory.StartNew(() =>
            {
                this.PluginData = this.getPluginData();

                this.FavoriteData = this.getFavoriteData();
            });

            if (this.isInitialized)
            {
                return;
            }

            this.isInitialized = true;
            // The remote refresh waits for the local reload so it works on the just-loaded lists.
            task.ContinueWith(p =>
            {
                this.RefreshPluginData();
            });
        }

        /// <summary>
        /// Returns false when the user has no account name, the plugin list is null, or any step
        /// throws; true once both lists are republished.
        /// </summary>
        private bool RefreshPluginData()
        {
            try
            {
                dynamic data = DataLayer;
                dynamic userInfo = User_Info;
                if (userInfo.data?.accountName == null)
                {
                    return false;
                }

                ClientInformation clientInfo = (ClientInformation)(data.ClientInformation);
                // Plugins are requested for the client's area code and favorites for the user's
                // account name.
                List<PluginData> pluginlist = TerminalService.GetPluginList(clientInfo.AreaInfo.AreaCode);
                var favorites = TerminalService.GetFavorites(userInfo.data.accountName);

                if (pluginlist == null)
                {
                    return false;
                }

                // The current lists are refilled in place, then copied into new instances below so
                // the setters publish new references.
                List<Plugin> savedPluginlist = this.PluginData ?? new List<Plugin>();
                List<Plugin> savedFavoriteList = this.FavoriteData ?? new List<Plugin>();

                UpdatePluginList(savedPluginlist, pluginlist, favorites);
                UpdateFavoriteList(savedFavoriteList, favorites);

                data.CodeTable.InitializeParamInfo();

                //set back to view model
                this.PluginData = new List<Plugin>(savedPluginlist);
                this.FavoriteData = new List<Plugin>(savedFavoriteList);
            }
            catch (System.Exception ex)
            {
                LogHelper.Log<StartPageViewModel>(ex.ToString(), LogCategory.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compares trimmed, lower-cased names, so a favorite named " Pay " matches a plugin named
        /// "pay"; a null favorites list yields false.
        /// </summary>
        private bool IsFavoritesPlugin(string pluginName, List<PluginData> favorites)
        {
            bool isFav = false;

            if (favorites == null)
                return false;

            for (int i = 0; i < favorites.Count; i++)
            {
                if (favorites[i].PluginName.Trim().ToLower().Equals(pluginName.Trim().ToLower()))
                {
                    isFav = true;
                    break;
                }
            }

            return isFav;
        }
        private void UpdatePluginList(List<Plugin> savedPluginlist, List<PluginData> pluginList, List<PluginData> favoriteList)
        {
            if (pluginList != null)
            {
                // Plugins are ordered by PluginId before the saved list is cleared and refilled.
                pluginList = pluginList.OrderBy(p => p.PluginId).ToList();

                if (savedPluginlist == null)
                {
                    savedPluginlist = new List<Plugin>();
                }
                else
                {
                    savedPluginlist.Clear();
                }

                foreach (PluginData p in pluginList)
                {
                    // Each plugin targets MainRegion with its navigation URI as route, its name as
                    // image key and an empty background.
                    savedPluginlist.Add(new Plugin()
                    {
                        Id = p.PluginId,
                        Name = p.PluginName,
                        Title = p.DisplayName,
                        Image = p.PluginName,
                        RegionName = "MainRegion",
                        RegionURL = p.NavigationUri,
                        Background = "", 
                        Version = p.Version
                    });
                }

                dynamic data = _pageData;
                // The rebuilt list is written back to the page data store so later reads by
                // getPluginData see it.
                data.SetPlugins(savedPluginlist);
            }
        }

        private void UpdateFavoriteList(List<Plugin> savedFavoriteList, List<PluginData> favoriteList)
        {
            // A null favorites list leaves both the saved list and the page store unchanged.
            if (favoriteList != null)
            {
                favoriteList = favoriteList.OrderBy(p => p.PluginId).ToList();

                if (savedFavoriteList == null)
                {
                    savedFavoriteList = new List<Plugin>();
                }
                else
                {
                    savedFavoriteList.Clear();
                }

                foreach (PluginData p in favoriteList)
                {
                    savedFavoriteList.Add(new Plugin()
                    {
                        Id = p.PluginId,
                        Name = p.PluginName,
                        Title = p.DisplayName,
                        Image = p.PluginName,
                        RegionName = "MainRegion",
                        RegionURL = p.NavigationUri,
                        Background = "", 
                        Version = p.Version
                    });

                }
                dynamic data = _pageData;
                // The favorites are stored in the page data store the same way as the plugins.
                data.SetFavoritePlugins(savedFavoriteList);
            }
        }
    }
}
