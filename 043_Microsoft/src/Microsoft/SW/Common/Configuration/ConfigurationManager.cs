using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SW.Common.Configuration
{
    /// <summary>
    /// One configuration entry: name, value and its sub-entries.
    /// </summary>
    public class ConfigurationItem
    {
        public ConfigurationItem()
        {
            Items = new List<ConfigurationItem>();
        }

        public string ItemName { get; set; }

        public string ItemValue { get; set; }

        public bool HasLocalServer { get; set; }

        public List<ConfigurationItem> Items { get; set; }
    }

    /// <summary>
    /// Loads the module routing configuration from Config\Routing.xml under the client folder:
    /// nested Item elements with attributes Name, Value and HasLocalServer.
    /// </summary>
    public class ConfigurationManager
    {
        public ConfigurationManager()
            : this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "Routing.xml"))
        {
        }

        public ConfigurationManager(string configFile)
        {
            ConfigFile = configFile;
        }

        public string ConfigFile { get; private set; }

        /// <summary>
        /// The top-level items of the file; none when the file does not exist.
        /// </summary>
        public List<ConfigurationItem> LoadConfiguration()
        {
            if (!File.Exists(ConfigFile))
            {
                return new List<ConfigurationItem>();
            }
            return XDocument.Load(ConfigFile).Root.Elements("Item").Select(ToItem).ToList();
        }

        private static ConfigurationItem ToItem(XElement element)
        {
            return new ConfigurationItem
            {
                ItemName = (string)element.Attribute("Name") ?? "",
                ItemValue = (string)element.Attribute("Value") ?? "",
                HasLocalServer = string.Equals((string)element.Attribute("HasLocalServer"), "true", StringComparison.OrdinalIgnoreCase),
                Items = element.Elements("Item").Select(ToItem).ToList()
            };
        }
    }
}
