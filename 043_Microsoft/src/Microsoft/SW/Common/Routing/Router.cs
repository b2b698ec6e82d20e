/*
 * Static front for one shared RoutingTable built from ConfigurationManager. The static constructor
 * loads it, and each lookup rebuilds it first when it is empty, so a configuration with no routes
 * is read again on every SearchByModuleName call.
 */
using Microsoft.SW.Common.Configuration;
using Microsoft.SW.Common.LoggerUtility;

namespace Microsoft.SW.Common.Routing
{
    public class Router
    {
        private static RoutingTable _routTable;

        static Router()
        {
            Initialize();
        }

        public static void Initialize()
        {
            if (_routTable == null || _routTable.IsEmptyOrNull)
            {
                _routTable = new RoutingTable(new ConfigurationManager());
            }
        }

        /// <summary>
        /// When the table has entries, the same instance is cleared and refilled in place.
        /// </summary>
        public static void Reload()
        {
            if (_routTable.IsEmptyOrNull)
            {
                _routTable = new RoutingTable(new ConfigurationManager());
            }
            else
            {
                _routTable.Reload(new ConfigurationManager());
            }
        }

        public static RoutingConfig SearchByModuleName(string moduleName)
        {
            if (_routTable.IsEmptyOrNull)
            {
                _routTable = new RoutingTable(new ConfigurationManager());
            }
            return _routTable.GetRoutingConfig(moduleName);
        }
    }
}
