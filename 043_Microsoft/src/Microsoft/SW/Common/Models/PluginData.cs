/*
 * Plain data holder for one plugin: its identity, display text, version, type, icon, parent and
 * dependency links, and navigation target. Every field is stored as a string with no checks,
 * IsEffective, CreateTime and UpdateTime included.
 */
using System;

namespace Microsoft.SW.Common.Models
{
    public class PluginData
    {
        public string PluginId { set; get; }
        public string PluginName { set; get; }
        public string DisplayName { set; get; }
        /// <summary>
        /// 版本号
        /// </summary>
        public string Version { set; get; }
        public string PluginType { set; get; }
        public string Icon { set; get; }
        public string IsEffective { set; get; }
        public string CreateTime { set; get; }
        public string UpdateTime { set; get; }
        public string Description { set; get; }
        public string ParentId { set; get; }
        public string DepPluginId { set; get; }
        public string Alias { set; get; }
        public string NavigationUri { set; get; }
    }
}
