/*
 * Holds one plugin record from the plugin-list and favorites replies. Every field is a string,
 * including isEffective and the two timestamps. GetPluginList and GetFavorites copy each field
 * one-to-one into PluginData.
 */
namespace MITEVEX.TerminalServices.Models
{
    public class HttpResponsePlugIn
    {
        public string pluginId { get; set; }
        public string pluginName { get; set; }
        public string displayName { get; set; }
        public string version { get; set; }
        public string pluginType { get; set; }
        public string icon { get; set; }
        public string isEffective { get; set; }
        public string createTime { get; set; }
        public string updateTime { get; set; }
        public string description { get; set; }
        public string parentId { get; set; }
        public string depPluginId { get; set; }
        public string alias { get; set; }
        public string navigationUri { get; set; }
    }
}
