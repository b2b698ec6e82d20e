using System.Dynamic;
using System.Windows.Controls;
using Microsoft.Practices.ServiceLocation;

namespace MITEVEX.Module.Core.Login.ViewModels
{
    public partial class LoginViewModel
    {
        /// <summary>
        /// 登录页面加载完成: 页面文字是登录结果(JSON)时由checkHTML处理, 否则由checkCookie查看会话cookie.
        /// 登录成功后把会话cookie存入DataLayer.Cookies, 转到主页并显示状态栏;
        /// 仍是登录表单时留在本页 (登录被拒时checkHTML已提示并退出).
        /// </summary>
        private void HandleWebPageUpdate(WebBrowser webBrowser)
        {
            SuppressScriptErrors(webBrowser);

            dynamic document = webBrowser.Document;
            // A null document or body gives empty text instead of throwing.
            string text = document?.body?.innerText ?? string.Empty;

            // A recognized login result is decided by resultFlag "1" in User_UserInfo; any other
            // page is decided by the session cookie.
            bool loggedIn = checkHTML(text, webBrowser)
                ? ((dynamic)ServiceLocator.Current.GetInstance<DynamicObject>("User_UserInfo")).resultFlag == "1"
                : checkCookie(text);
            if (!loggedIn)
            {
                return;
            }

            dynamic dataLayer = ServiceLocator.Current.GetInstance<DynamicObject>("DataLayer");
            // Stored before navigating, so the views opened next already find the session cookies.
            dataLayer.Cookies = GetCookies(URL);

            _regionManager.RequestNavigate("MainRegion", "StartPage");
            _regionManager.RequestNavigate("StatusRegion", "StatusBar");
        }
    }
}
