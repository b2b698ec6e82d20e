/*
 * Reads and writes the locally stored client identity, and relays start-page requests to a server
 * through a named communication service. The local identity lives either in a ClickOnce app-data
 * file or in an XML file on disk; which one is chosen depends on whether the app runs as
 * ClickOnce. Each remote method builds an anonymous request object and passes it, with a module
 * name and a command name, to CommunicationService.Send. It then maps the typed reply into shared
 * model types. Client-ID replies count as successful only when resultFlag is "1". Most failures
 * are swallowed and give null, an empty or partial list, or an empty string, depending on the
 * method.
 */
using Microsoft.Practices.ServiceLocation;
using Microsoft.SW.Common;
using Microsoft.SW.Common.ClickOnce;
using Microsoft.SW.Common.Define;
using Microsoft.SW.Common.Hardware.Models;
using Microsoft.SW.Common.JsonUtility;
using Microsoft.SW.Common.LoggerUtility;
using Microsoft.SW.Common.Models;
using Microsoft.SW.Common.Storage;
using Microsoft.SW.Common.XmlUtility;
using SW.ITerminalSerivces;
using MITEVEX.TerminalServices.Models;
using MITEVEX.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace MITEVEX.TerminalServices
{
    /// <summary>
    /// MEF exports this class under the "TerminalService" contract as ITerminalService. The Shared
    /// policy makes the container hand out one instance.
    /// </summary>
    [Export("TerminalService", typeof(ITerminalService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TerminalServices : ITerminalService
    {
        /// <summary>
        /// Resolved once in the constructor; every remote method sends through it.
        /// </summary>
        ICommunicationService CommunicationService { get; set; }

        [Import]
        ILogger _logger { get; set; }

        /// <summary>
        /// The lookup goes through ServiceLocator.Current, so the locator must already be
        /// configured with a "CommunicationService" registration when MEF creates this part.
        /// </summary>
        public TerminalServices()
        {
            CommunicationService = ServiceLocator.Current.GetInstance<ICommunicationService>("CommunicationService");
        }

        /// <summary>
        /// Returns the saved identity, or null when the on-disk file is absent. The ClickOnce
        /// branch has no existence check and deserializes whatever ReadAppDataFile returns.
        /// </summary>
        public ClientInformation GetLocalClientID()
        {
            if (AppInstallHelper.IsClickOnceAppRun)
            {
                return XmlHelper.ConvertStr2Object<ClientInformation>(
                   ClickOnceApplicationDataHelper.ReadAppDataFile(GlobalDefine.ClientInfoSavedFile));
            }

            // With a base directory of C:\App\ this gives C:\App\data\clientinfo\clientinfo.xml.
            var infoFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "clientinfo", "clientinfo.xml");

            if (!File.Exists(infoFilePath))
            {
                return null;
            }

            return XmlHelper.ReadXmlFile2Object<ClientInformation>(infoFilePath);
        }

        /// <summary>
        /// Counterpart of GetLocalClientID: wraps the hardware info and the chosen area into one
        /// ClientInformation and serializes it as XML.
        /// </summary>
        public void SaveClientID(ClientHDInfo hdInfo, Area selArea)
        {
            var m_clientInfo = new ClientInformation { HDInfo = hdInfo, AreaInfo = selArea };

            if (AppInstallHelper.IsClickOnceAppRun)
            {
                ClickOnceApplicationDataHelper.SaveAppDataToFile(XmlHelper.ConvertObject2Str(m_clientInfo),
                   GlobalDefine.ClientInfoSavedFile);
                // Returning here keeps ClickOnce runs from also writing into
                // ClientInfoSavedDirectory.
                return;
            }

            // Ensures the target directory exists before the XML file is written into it.
            if (!Directory.Exists(GlobalDefine.ClientInfoSavedDirectory))
            {
                Directory.CreateDirectory(GlobalDefine.ClientInfoSavedDirectory);
            }

            XmlHelper.SaveObject2XmlFile(m_clientInfo, Path.Combine(
                GlobalDefine.ClientInfoSavedDirectory, "clientinfo.xml"));
        }

        /// <summary>
        /// Asks the server for the client ID registered for a hardware ID in an area. On success
        /// only ClientID and the area fields are filled; other ClientHDInfo fields stay default.
        /// Returns null on a null reply, on any flag other than "1", or after logging an exception.
        /// </summary>
        public ClientInformation SearchClientId(string hId, string areaCode)
        {
            try
            {
                var list = new { hid = hId, areaCode };

                var searchInfo = CommunicationService.Send<HttpResponseClientInfo>("AppInitModule", "SW.Start.SearchClientID", list);

                // A null reply makes the left side null, which is not equal to "1", so control
                // falls through to return null.
                if (searchInfo?.resultFlag == "1")
                {
#pragma warning disable S3220 // Method calls should not resolve ambiguously to overloads with "params"
                    var resultObj = new ClientInformation
                    {
                        HDInfo = new ClientHDInfo { ClientID = searchInfo.clientId },
                        AreaInfo = new Area { AreaCode = searchInfo.areaCode, AreaName = searchInfo.areaName, AreaCName = searchInfo.areaCname, AreaServer = searchInfo.serverAddress }
                    };
#pragma warning restore S3220 // Method calls should not resolve ambiguously to overloads with "params"

                    return resultObj;
                }

                return null;
            }
            catch (Exception ex)
            {
                LogHelper.Log<TerminalServices>(ex.ToString(), LogCategory.Exception);
                return null;
            }
        }

        /// <summary>
        /// Returns null only when the reply itself is null. When an exception is swallowed, the
        /// method returns the list built so far. That list is empty if Send threw, and partial if,
        /// for example, a null element in the reply throws while mapping.
        /// </summary>
        public List<Area> GetAreaList()
        {
            var areaList = new List<Area>();
            try
            {
                var list = new { areaCode = "" };

                var getArea = CommunicationService.Send<HttpResponseArea[]>("AppInitModule", "SW.Start.GetAreaList", list);

                if (getArea == null)
                {
                    return null;
                }

                foreach (var hr in getArea)
                {
                    // Only the code and the names are copied, so AreaServer stays null on every
                    // entry.
                    areaList.Add(new Area { AreaCode = hr.areaCode, AreaCName = hr.areaCname, AreaName = hr.areaName });
                }
            }
            catch (Exception)
            {
            }

            return areaList;
        }

        /// <summary>
        /// Registers this machine's hardware details for an area and returns the new ID. If client
        /// or area is null, building the request throws inside the try. getClientId then stays null
        /// and the method returns null.
        /// </summary>
        public ClientInformation CreateClientID(ClientHDInfo client, Area area)
        {
            HttpResponseClientIdCreated getClientId = null;
            try
            {
                // Only the first MAC address is sent: ["A","B"] sends "A", while a null or empty
                // list sends "".
                var list = new
                {
                    hid = client.HID,
                    areaCode = area.AreaCode,
                    applyHospital = "",
                    mac = (client.MacAddress == null || client.MacAddress.Count() < 1) ? "" : client.MacAddress[0],
                    cpu = client.CPUSerial,
                    mem = client.MemModel,
                    hd = client.HdSerialNo,
                    os = client.OSVersion
                };

                getClientId = CommunicationService.Send<HttpResponseClientIdCreated>("AppInitModule", "SW.Start.CreateClientID", list);
            }
            catch (Exception)
            {
            }


            // Reached even after a swallowed exception; getClientId is then null and the method
            // returns null.
            if (getClientId?.resultFlag == "1")
            {
#pragma warning disable S3220 // Method calls should not resolve ambiguously to overloads with "params"
                // Server values win, and the requested area fills any null. For example, if the
                // reply has areaCode "X" but no serverAddress, AreaCode becomes "X" and AreaServer
                // is area.AreaServer.
                var result = new ClientInformation
                {
                    HDInfo = new ClientHDInfo { ClientID = getClientId.clientId },
                    AreaInfo = new Area { AreaCode = getClientId.areaCode ?? area.AreaCode, AreaName = getClientId.areaName ?? area.AreaName, AreaCName = getClientId.areaCname ?? area.AreaCName, AreaServer = getClientId.serverAddress ?? area.AreaServer }
                };
#pragma warning restore S3220 // Method calls should not resolve ambiguously to overloads with "params"

                return result;
            }

            return null;
        }

        /// <summary>
        /// Returns null when the reply is null. Otherwise it returns the mapped list, which is
        /// empty or partial if an exception was swallowed.
        /// </summary>
        public List<PluginData> GetPluginList(string areacode)
        {
            var li = new List<PluginData>();
            try
            {
                var list = new { areaCode = areacode };

                var plugins = CommunicationService.Send<HttpResponsePlugIn[]>("StartPageModule", "SW.Start.GetPluginListByArea", list);

                if (plugins == null)
                {
                    return null;
                }

                foreach (var plugin in plugins)
                {
                    // This mapping is duplicated in GetFavorites; a new PluginData field must be
                    // copied in both places.
                    li.Add(new PluginData
                    {
                        Alias = plugin.alias,
                        CreateTime = plugin.createTime,
                        DepPluginId = plugin.depPluginId,
                        Description = plugin.description,
                        DisplayName = plugin.displayName,
                        Icon = plugin.icon,
                        IsEffective = plugin.isEffective,
                        ParentId = plugin.parentId,
                        PluginId = plugin.pluginId,
                        PluginName = plugin.pluginName,
                        PluginType = plugin.pluginType,
                        UpdateTime = plugin.updateTime,
                        Version = plugin.version,
                        NavigationUri = plugin.navigationUri
                    });
                }
            }
            catch (Exception)
            {
            }

            return li;
        }

        /// <summary>
        /// Same reply type and mapping as GetPluginList, but keyed by user and sent to the
        /// SW.Start.GetFavorites command.
        /// </summary>
        public List<PluginData> GetFavorites(string userId)
        {
            var li = new List<PluginData>();
            try
            {
                var list = new { userId };

                var plugins = CommunicationService.Send<HttpResponsePlugIn[]>("StartPageModule", "SW.Start.GetFavorites", list);
                if (plugins == null)
                {
                    return null;
                }

                foreach (var plugin in plugins)
                {
                    li.Add(new PluginData
                    {
                        Alias = plugin.alias,
                        CreateTime = plugin.createTime,
                        DepPluginId = plugin.depPluginId,
                        Description = plugin.description,
                        DisplayName = plugin.displayName,
                        Icon = plugin.icon,
                        IsEffective = plugin.isEffective,
                        ParentId = plugin.parentId,
                        PluginId = plugin.pluginId,
                        PluginName = plugin.pluginName,
                        PluginType = plugin.pluginType,
                        UpdateTime = plugin.updateTime,
                        Version = plugin.version,
                        NavigationUri = plugin.navigationUri
                    });
                }
            }
            catch (Exception)
            {
            }

            return li;
        }

        /// <summary>
        /// The reply is read as a raw string and then parsed as JSON. The method returns resultFlag
        /// when parsing yields an object, and the raw text when it yields null. It returns an empty
        /// string if Send threw, and null if Send returned null.
        /// </summary>
        public string SetFavorites(string userId, string[] pluginList)
        {
            var result = string.Empty;
            try
            {
                var list = new { userId, pluginList };

                // This goes to "ToolbarModule", while GetFavorites reads from "StartPageModule".
                result = CommunicationService.Send<string>("ToolbarModule", "SW.Start.SetFavorites", list);
            }
            catch (Exception)
            {
            }

            if (!string.IsNullOrWhiteSpace(result))
            {
                // Parsing sits outside the try, so any exception ConvertToObj throws reaches the
                // caller.
                var ret = JsonHelper.ConvertToObj<HttpResponseAddFavorite>(result);

                if (ret != null)
                    result = ret.resultFlag;
            }

            return result;
        }

        /// <summary>
        /// The reply is typed as XElement. The explicit string cast yields the element's text
        /// content, or null when the reply is null. Exceptions are logged and give an empty string.
        /// </summary>
        public string GetRandomNumber()
        {
            try
            {
                // The command takes no parameters, so an empty anonymous object is sent.
                var list = new { };

                var ret = CommunicationService.Send<XElement>("AppInitModule", "SW.Start.GetRandomNumber", list);

                return (string)ret;
            }
            catch (Exception ex)
            {
                LogHelper.Log<TerminalServices>(ex.ToString(), LogCategory.Exception);
                return string.Empty;
            }
        }
    }
}
