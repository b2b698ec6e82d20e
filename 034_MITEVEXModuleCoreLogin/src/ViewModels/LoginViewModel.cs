/*
 * Runs a web login inside a WPF WebBrowser. It builds the login page address from client hardware
 * identifiers and server settings, reads the server's JSON reply to decide success or failure, and
 * can read the browser's cookies through WinINet. On success the reply is loaded into the shared
 * data layer. On failure it switches to a review page and ends the process after a warning. The
 * view model is one shared MEF instance, and services such as the data layer are fetched by name
 * as dynamic objects, so their members are resolved only at run time.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Web;
using System.Text;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using MITEVEX.Module.Core.Login.Base;
using System.Runtime.InteropServices;
using MITEVEX.Module.Core.Login.Models;
using System.Windows.Threading;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.Logging;
using System.Windows;
using System.Reflection;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.SW.Common.Define;
using System.Windows.Resources;
using System.Windows.Media;
using System.Dynamic;

namespace MITEVEX.Module.Core.Login.ViewModels
{
    [Export(typeof(LoginViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class LoginViewModel : BindableBase
    {
        private IRegionManager _regionManager;
        private MITEVEX.Interface.ILogger _logger;

        [ImportingConstructor]
        public LoginViewModel(IRegionManager regionManager, MITEVEX.Interface.ILogger logger)
        {
            _regionManager = regionManager;
            _logger = logger;

            // The load-completed command passes the WebBrowser itself as the parameter to
            // HandleWebPageUpdate.
            WebLoadCompletedCommand = new DelegateCommand<WebBrowser>(HandleWebPageUpdate);

            ////------------------------------- 主窗体样式设置 -------------------------------
            dynamic shellWindowManager = ServiceLocator.Current.GetInstance<DynamicObject>("SimpleShellWindows");
            // Calls on the dynamic shell manager are bound at run time, so a renamed or missing
            // member throws a runtime binder exception here rather than failing the build.
            shellWindowManager.setWindowsTitle("登录");
            shellWindowManager.ViewModel.ImageSource = "/SW.Module.Core.SimpleShell;component/main_backgroud_w.jpg";
        }

        public DelegateCommand<WebBrowser> WebLoadCompletedCommand { get; set; }

        public DelegateCommand<WebBrowser> HideJSErrorCommand { get; set; }

        /// <summary>
        /// The address is rebuilt on every read, so each access queries the data layer and login
        /// parameters again; checkHTML reads it a second time only to log it.
        /// </summary>
        public string URL
        {
            get
            {
                dynamic dataLayer = ServiceLocator.Current.GetInstance<DynamicObject>("DataLayer");

                string HDInfo = string.Empty;

                try
                {
                    // Both identifiers are joined with "!!" and then URL-encoded, so a ClientID of
                    // "c 1" and a HID of "h" become "c+1!!h".
                    HDInfo = dataLayer.ClientInformation.HDInfo.ClientID + "!!" + dataLayer.ClientInformation.HDInfo.HID;
                    //编码
                    HDInfo = HttpUtility.UrlEncode(HDInfo);
                }
                catch (System.Exception ex)
                {
                    // If any step fails, HDInfo keeps its empty value and the address is still
                    // built, just with an empty clientID.
                    _logger.Log<LoginViewModel>("URL属性：" + ex.Message, Category.Exception);
                }

                LoginParameters parameters = LoginParameters.GetParameter();
                // The service value is appended last and unencoded, giving
                // {CASUrl}?clientID={ids}&noticket=true&service={server}{ServerPath}. With a
                // redirect it becomes service={RedirectUrl}?url={server}{ServerPath}.
                string URL = string.Format("{0}?clientID={1}&noticket=true&service=", parameters.CASUrl, HDInfo);
                // A null server address, as when the data layer lookup returned null, is inserted
                // by string.Format as an empty string.
                object ServerPath = !DebugDefine.IsDebugMode ? dataLayer?.ServerAdress : "http://192.168.1.224:18840/";

                if (string.IsNullOrWhiteSpace(parameters.RedirectUrl))
                {
                    URL += string.Format("{0}{1}", ServerPath, parameters.ServerPath);
                }
                else
                {
                    URL += string.Format("{0}?url={1}{2}", parameters.RedirectUrl, ServerPath, parameters.ServerPath);
                }

                return URL;
            }
        }


        private void SuppressScriptErrors(WebBrowser webBrowser)
        {
            // Reflection reads the WPF control's private field holding the underlying COM browser;
            // the method returns quietly when that field is absent or not yet set.
            FieldInfo fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            if (fiComWebBrowser == null) return;
            object objComWebBrowser = fiComWebBrowser.GetValue(webBrowser);
            if (objComWebBrowser == null) return;
            // Setting Silent on the COM object stops script error dialogs from appearing.
            objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { true });
        }

        /// <summary>
        /// 根据输出的JSON数据判断登录
        /// </summary>
        private bool checkHTML(string JSON, WebBrowser webBrowser)
        {
            string temp = JSON;
            if (string.IsNullOrWhiteSpace(temp)) return false;

            // Detection works on a flattened, lower-cased copy, while parsing below uses the
            // unmodified JSON.
            temp = temp.Replace("\n", string.Empty).Replace("\r", string.Empty).Trim().ToLower();

            string key = "\"resultflag\":";

            // A reply such as {"resultFlag":"1"} passes this test; an HTML login page without that
            // key returns false.
            if (!string.IsNullOrWhiteSpace(temp) && temp.Length > key.Length && temp.Contains(key))//判断是否是成功返回的状态
            {
                JObject login = JObject.Parse(JSON);
                try
                {
                    // The indexer is case-sensitive, so only the exact key "resultFlag" is read,
                    // even though detection ignored case; a missing key makes this a failure.
                    if (login["resultFlag"]?.ToString() == "1")
                    {
                        _logger.Log<LoginViewModel>(string.Format("{0}服务端返回结果【成功】", URL), Category.Debug);
                        var user = JsonConvert.DeserializeObject<User>(JSON);

                        dynamic dataLayer = ServiceLocator.Current.GetInstance<DynamicObject>("DataLayer");
                        dataLayer.User.Load(JSON); //set user sessionId and other values

                        //更新SessionID
                        dataLayer.ClientInformation = dataLayer.ClientInformation;
                    }
                    else
                    {
                        _logger.Log<LoginViewModel>(string.Format("{0}服务端返回结果【失败】：{1}", URL, JSON), Category.Debug);
                        //登录失败时，隐藏网页，加载登录失败路由
                        webBrowser.Visibility = Visibility.Hidden;

                        //启动“审核中”页面
                        UriQuery query = new UriQuery();
                        query.Add("ViewState", "Review");
                        _regionManager.RequestNavigate("MainRegion", new Uri("StartPage" + query.ToString(), UriKind.Relative));
                        _regionManager.RequestNavigate("StatusRegion", "StatusBar");

                        Window mainWindow = Application.Current.MainWindow;
                        // Disabling the main window and then showing a modal warning blocks
                        // further use. Confirming with OK ends the process with exit code 0.
                        mainWindow.IsEnabled = false;
                        if (MessageBox.Show(mainWindow, "您不在试点范围内，暂不能使用本客户端！", "提示", MessageBoxButton.OK, MessageBoxImage.Warning) == MessageBoxResult.OK)
                        {
                            Environment.Exit(0);
                        }
                    }
                }
                catch (Exception err)
                {
                    // Parse and handling errors are only logged, and the method still reports the
                    // reply as recognised.
                    _logger.Log<LoginViewModel>(err.Message, Category.Exception);
                }

                // True means a result reply was seen and handled, not that login succeeded.
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool checkCookie(string html)
        {
            // Cookies are looked up for the full login address, query string included.
            string cookies = GetCookies(URL);

            // Page text containing this marker after its first character is treated as the login
            // form still being shown.
            if (html.IndexOf("忘记密码") > 0)
            {
                return false;
            }
            else
            {
                if (string.IsNullOrEmpty(cookies))
                {
                    return false;
                }

                foreach (string cookie in cookies.Split(';'))
                {
                    // Splitting into at most two parts keeps any '=' inside the cookie value.
                    string[] pairs = cookie.Split(new char[] { '=' }, 2);
                    if (pairs[0].Trim().ToUpper().Equals("JSESSIONID"))
                    {
                        User user = new User();
                        user.data = new User.Accountvo();
                        user.sessionId = pairs[1];

                        return true;
                    }
                }
                return false;
            }
        }

        private bool ExtendFrameControl_oncontextmenu()
        {
            return false;
        }

        #region DllImport
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool InternetGetCookieEx(string pchURL, string pchCookieName, StringBuilder pchCookieData, ref uint pcchCookieData, int dwFlags, IntPtr lpReserved);
        /// <summary>
        /// The first call uses a 1024-character buffer. On failure, the call updates datasize to
        /// the size it needs, and a second call with a buffer of that size is tried. A zero size or
        /// a second failure gives null.
        /// </summary>
        private static string GetCookies(string url)
        {
            uint datasize = 1024;
            StringBuilder cookieData = new StringBuilder((int)datasize);
            if (!InternetGetCookieEx(url, null, cookieData, ref datasize, 0x00002000, IntPtr.Zero))
            {
                if (datasize <= 0)
                    return null;
                cookieData = new StringBuilder((int)datasize);
                if (!InternetGetCookieEx(url, null, cookieData, ref datasize, 0x00002000, IntPtr.Zero))
                    return null;
            }
            return cookieData.ToString();
        }
        #endregion
    }
}
