namespace MITEVEX.Core.StartPage.Models
{
    /// <summary>
    /// 主页上的一个插件: 打开时在RegionName区域导航到RegionURL.
    /// </summary>
    public class Plugin
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Title { get; set; }

        public string Image { get; set; }

        public string RegionName { get; set; }

        /// <summary>
        /// The view opened inside the region RegionName when the plugin is opened.
        /// </summary>
        public string RegionURL { get; set; }

        /// <summary>
        /// 磁贴颜色, 如 #a3d768.
        /// </summary>
        public string Background { get; set; }

        public string Version { get; set; }
    }
}
