/*
 * Static helpers that collect this machine's hardware details and build a hardware ID from a
 * random number. AppInitViewModel fills a ClientHDInfo with GetHardwarInformation, then sets its
 * HID from CompositeHID using the terminal service's random number.
 */
using Microsoft.SW.Common.Hardware;
using Microsoft.SW.Common.Hardware.Models;

namespace MITEVEX.AppInit.Common
{
    public class HardwareHelper
    {
        /// <summary>
        /// 获取客户端硬件信息
        /// </summary>
        /// <returns></returns>
        public static ClientHDInfo GetHardwarInformation()
        {
            // Each field comes from its own HardwareUtility call; HID and ClientID are left unset
            // for the caller.
            return new ClientHDInfo
            {
                MacAddress = HardwareUtility.GetNetCardMACAddress(),
                MemModel = HardwareUtility.GetMemModel(),
                HdSerialNo = HardwareUtility.GetHardDiskSerialNumber(),
                CPUSerial = HardwareUtility.GetCPUSerial(),
                OSVersion = HardwareUtility.GetOSVersion()
            };
        }

        /// <summary>
        /// 合成硬件ID
        /// </summary>
        /// <param name="randomNumber"></param>
        /// <returns></returns>
        public static string CompositeHID(string randomNumber)
        {
            // Passes the random number to CharacterCode.GetSealedNewInstallId and returns its
            // result unchanged.
            return CharacterCode.GetSealedNewInstallId(randomNumber);
        }
    }
}
