/*
 * Runs the start-up flow: initialize routing, obtain or create a client ID for this machine, store
 * it in shared configuration, then navigate to the login page. The view executes
 * InitStartFlowCommand, which calls InitStartFlow, which calls CheckClientID. A null or empty ID
 * shows a server-connection message and ends the process. CheckClientID combines hardware details,
 * a random number from the terminal service and, when the server has no client record, an area
 * picked in the AreaSelection dialog. The DataLayer configuration object and the terminal service
 * are both fetched from the MEF container.
 */
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Practices.Prism.Regions;
using Microsoft.SW.Common.Hardware.Models;
using Microsoft.SW.Common.LoggerUtility;
using Microsoft.SW.Common.Routing;
using MITEVEX.Interface;
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Dynamic;
using System.Windows;
using ITerminalSerivces = SW.ITerminalSerivces;

namespace MITEVEX.AppInit.ViewModels
{
    [Export(typeof(AppInitViewModel))]
    public class AppInitViewModel : BindableBase
    {
        public DelegateCommand InitStartFlowCommand { get; set; }

        #region private fields
        private IRegionManager _regionManager;
        private CompositionContainer _container;
        private ILogger _logger;
        #endregion

        #region constructors
        [ImportingConstructor]
        public AppInitViewModel(IRegionManager regionManager, CompositionContainer container, ILogger logger)
        {
            _regionManager = regionManager;
            _container = container;
            _logger = logger;
            // No CanExecute delegate is given, so the command can always run.
            InitStartFlowCommand = new DelegateCommand(InitStartFlow);
        }

        #endregion

        #region private methods

        /// <summary>
        /// 检查客户端ID，要求客户端具备唯一性
        /// </summary>
        /// <returns>客户端ID</returns>
        private string CheckClientID()
        {
            // Routing is initialized before any service call; Router.Reload runs only after the
            // new client information is written.
            LoadRoutingTable();
            // These two lookups sit outside the try, so a failure here escapes this method; config
            // is dynamic, so the ClientInformation assignment below is resolved at runtime.
            dynamic config = _container.GetExportedValue<DynamicObject>("DataLayer");
            var service = _container.GetExportedValue<ITerminalSerivces.ITerminalService>("TerminalService");
            try
            {
                var hdInfo = Common.HardwareHelper.GetHardwarInformation();
                var randomNumber = service.GetRandomNumber();
                // An empty random number ends the check with an empty string, which InitStartFlow
                // treats like any other failure.
                if (string.IsNullOrEmpty(randomNumber))
                {
                    LogHelper.Log<AppInitViewModel>("获取随机数失败！", LogCategory.Debug);
                    return string.Empty;
                }
                hdInfo.HID = Common.HardwareHelper.CompositeHID(randomNumber);
                LogHelper.Log<AppInitViewModel>("机器HID：" + hdInfo.HID, LogCategory.Debug);
                var clientInfo = service.SearchClientId(hdInfo.HID, string.Empty);
                //不存在客户端信息，再创建新客户端
                if (string.IsNullOrEmpty(clientInfo?.HDInfo?.ClientID))
                {
                    var selectArea = _container.GetExportedValue<AreaSelection>();
                    selectArea.Owner = Application.Current.MainWindow;
                    // ShowDialog blocks until the window closes, so the selected area is read only
                    // after the dialog is dismissed.
                    selectArea.ShowDialog();

                    var vm = _container.GetExportedValue<AreaSelectionViewModel>();
                    var selectedArea = vm?.SelectedArea;

                    //利用选择区域创建新ID
                    if (selectedArea != null)
                    {
                        // If no area is selected, clientInfo keeps the search result and the ID
                        // check below fails.
                        clientInfo = service.CreateClientID(hdInfo, selectedArea);
                    }
                }
                // When creation was skipped or returned no ID, ClientID becomes null and the next
                // line returns an empty string.
                hdInfo.ClientID = clientInfo?.HDInfo?.ClientID;

                if (string.IsNullOrEmpty(hdInfo.ClientID)) return string.Empty;
                //客户端ID，区域ID写入配置
                config.ClientInformation = new ClientInformation { HDInfo = hdInfo, AreaInfo = clientInfo.AreaInfo };
                Router.Reload();
                return hdInfo.ClientID;
            }
            catch (Exception ex)
            {
                // Exceptions yield null rather than empty; both fail the IsNullOrEmpty check in
                // InitStartFlow.
                _logger.Log<AppInitViewModel>(ex.ToString(), Category.Exception);
                return null;
            }
        }

        /// <summary>
        /// 开始初始化应用程序
        /// </summary>
        private void InitStartFlow()
        {
            //初始化流程，检查客户端ID，有异常处理异常，没有异常的话正常转LoginPage页面
            if (string.IsNullOrEmpty(CheckClientID()))
            {
                // The process exits when the box returns OK; otherwise the method returns without
                // navigating.
                MessageBoxResult result = MessageBox.Show("服务器连接异常。", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (result == MessageBoxResult.OK)
                    Environment.Exit(0);
                return;
            }

            //转页面到登录界面
            UriQuery query = new UriQuery
            {
                {"Name", "RequestNavigate" }
            };
            // The query string is appended to LoginPage, giving the relative URI
            // LoginPage?Name=RequestNavigate for MainRegion.
            _regionManager.RequestNavigate("MainRegion", new Uri("LoginPage" + query.ToString(), UriKind.Relative));
        }

        private void LoadRoutingTable()
        {
            // Called at the start of every CheckClientID run.
            Router.Initialize();
        }

        #endregion
    }
}
