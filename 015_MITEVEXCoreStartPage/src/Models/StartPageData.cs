using System.Collections.Generic;

namespace MITEVEX.Core.StartPage.Models
{
    /// <summary>
    /// 主页数据 (Config\startpage.xml 的根): 插件, 界面设置, 特别关注插件.
    /// Setting[0] 是无页面插件的颜色, Setting[1] 是可导航插件和特别关注插件的颜色.
    /// </summary>
    public class StartPageData
    {
        public List<Plugin> Plugin { get; set; }

        public List<ViewSetting> Setting { get; set; }

        public UserFavoritePlugins FavoritePlugin { get; set; }
    }

    /// <summary>
    /// 用户的特别关注插件 (Config\&lt;accountName&gt;\startpage.xml 的根).
    /// </summary>
    public class UserFavoritePlugins
    {
        public List<Plugin> FavoritePlugin { get; set; }
    }

    /// <summary>
    /// 一项界面设置.
    /// </summary>
    public class ViewSetting
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
