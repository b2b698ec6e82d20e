/*
 * Builds a lookup of RoutingConfig by module name from the configuration items that
 * ConfigurationManager loads. Each top-level item with child items becomes one entry. Its children
 * give protocol, server, port and path, which are joined into the Uri, plus method, timeout,
 * assembly, invoke type and credential. Reload clears and refills the same Hashtable, and
 * GetRoutingConfig returns null for unknown names.
 */
using System;
using System.Collections;
using System.Dynamic;
using System.Linq;
using Microsoft.Practices.ServiceLocation;
using Microsoft.SW.Common.Configuration;
using Microsoft.SW.Common.Define;

namespace Microsoft.SW.Common.Routing
{
    public class RoutingTable
    {
        private Hashtable _routingTable;

        public RoutingTable(ConfigurationManager configMgr)
        {
            _routingTable = new Hashtable();
            LoadConfigToRoutingTable(configMgr);
        }

        public void Reload(ConfigurationManager configMgr)
        {
            if (_routingTable == null)
            {
                _routingTable = new Hashtable();
            }
            _routingTable.Clear();
            LoadConfigToRoutingTable(configMgr);
        }

        public RoutingConfig GetRoutingConfig(string moduleName)
        {
            // Hashtable throws on a null key, so moduleName must not be null.
            if (!_routingTable.ContainsKey(moduleName))
            {
                return null;
            }
            return (RoutingConfig)_routingTable[moduleName];
        }

        public bool IsEmptyOrNull
        {
            get { return _routingTable == null || _routingTable.Count == 0; }
        }

        private void LoadConfigToRoutingTable(ConfigurationManager configMgr)
        {
            var list = configMgr.LoadConfiguration();
            foreach (var item in list)
            {
                // Items without children carry no route and are skipped entirely.
                if (item.Items == null || item.Items.Count < 1)
                {
                    continue;
                }
                RoutingConfig rConfig = new RoutingConfig();
                string protocol = "http";
                string domain = "";
                string port = "";
                string modularName = "";

                // The entry gets its key only when the item's own name is ModuleName, and
                // Hashtable.Add below throws on a null key.
                if (item.ItemName.Equals("ModuleName"))
                {
                    rConfig.ModuleName = item.ItemValue;
                }

                // Children are matched by exact, case-sensitive name. Unknown names are ignored,
                // and when a name repeats the last one wins.
                foreach (var subItem in item.Items)
                {
                    //set key and value
                    if (subItem.ItemName.Equals("Protocol"))
                    {
                        protocol = subItem.ItemValue;
                    }
                    if (subItem.ItemName.Equals("Server"))
                    {
                        domain = subItem.ItemValue;
                    }
                    if (subItem.ItemName.Equals("Path"))
                    {
                        modularName = subItem.ItemValue;
                    }
                    if (subItem.ItemName.Equals("Port"))
                    {
                        port = subItem.ItemValue;
                    }
                    if (subItem.ItemName.Equals("HttpMethod"))
                    {
                        rConfig.Method = subItem.ItemValue;
                    }
                    //WaitTimeOut
                    int value;
                    if (subItem.ItemName.Equals("WaitTimeOut"))
                    {
                        // A WaitTimeOut value that does not parse as an int leaves the default of
                        // 120.
                        if (int.TryParse(subItem.ItemValue, out value))
                        {
                            rConfig.WaitTimeOut = value;
                        }
                    }

                    if (subItem.ItemName.Equals("Assembly"))
                    {
                        rConfig.ModuleFullTypeName = subItem.ItemValue;
                    }

                    if (subItem.ItemName.Equals("InvokeType"))
                    {
                        // Enum.Parse here is case-sensitive and throws on text that names no
                        // InvokeType member.
                        rConfig.InvokeType = (InvokeType)Enum.Parse(typeof(InvokeType), subItem.ItemValue);
                    }

                    //set credential
                    if (subItem.ItemName.Equals("Credential"))
                    {
                        rConfig.Credential = new Credential();
                        switch (subItem.ItemValue)
                        {
                            case "None":
                                rConfig.Credential.CrententialType = CredentialType.None;
                                break;
                            case "NameAndPassword":
                                rConfig.Credential.CrententialType = CredentialType.NameAndPassword;
                                break;
                            case "Token":
                                rConfig.Credential.CrententialType = CredentialType.Token;
                                // Token requires the Credential item's first child to be
                                // CredentialAssembly, whose value becomes the type name; otherwise
                                // loading stops with an exception.
                                if (subItem.Items == null || subItem.Items.Count < 1 || !subItem.Items[0].ItemName.Equals("CredentialAssembly"))
                                {
                                    throw new Exception("You configured the credential type to 'token', but not set 'CredentialAssembly'.");
                                }
                                rConfig.Credential.AssemblyFullTypeName = subItem.Items[0].ItemValue;
                                break;
                            // Any other credential text falls back to None.
                            default:
                                rConfig.Credential.CrententialType = CredentialType.None;
                                break;
                        }
                    }
                }
                rConfig.Uri = string.Format("{0}://{1}:{2}/{3}", protocol, domain, port, modularName);

                // Outside debug mode, items flagged HasLocalServer take their base from the
                // DataLayer object's ServerAdress instead. It is joined to the path with no
                // separator, so one of the two must supply the "/".
                if (item.HasLocalServer && !DebugDefine.IsDebugMode)
                {
                    dynamic dataLayer = ServiceLocator.Current.GetInstance<DynamicObject>("DataLayer");
                    if (dataLayer != null && !string.IsNullOrWhiteSpace(dataLayer.ServerAdress))
                    {
                        rConfig.Uri = string.Format("{0}{1}", dataLayer.ServerAdress, modularName);
                    }
                }
                // Add throws on a duplicate key, so each ModuleName must be unique across the
                // configuration.
                _routingTable.Add(rConfig.ModuleName, rConfig);
            }
        }
    }
}
