using System.Collections.Generic;
using Microsoft.SW.Common.Hardware.Models;
using Microsoft.SW.Common.Models;

namespace SW.ITerminalSerivces
{
    /// <summary>
    /// 终端服务: 终端注册(随机数, 客户端编号, 区域), 插件与收藏, 本机保存的客户端信息.
    /// </summary>
    public interface ITerminalService
    {
        ClientInformation GetLocalClientID();

        void SaveClientID(ClientHDInfo hdInfo, Area selArea);

        ClientInformation SearchClientId(string hId, string areaCode);

        List<Area> GetAreaList();

        ClientInformation CreateClientID(ClientHDInfo client, Area area);

        List<PluginData> GetPluginList(string areacode);

        List<PluginData> GetFavorites(string userId);

        string SetFavorites(string userId, string[] pluginList);

        /// <summary>
        /// The server's random number, the input CharacterCode.GetSealedNewInstallId seals the
        /// install id with.
        /// </summary>
        string GetRandomNumber();
    }
}
