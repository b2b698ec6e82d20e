using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.SW.Common.Hardware
{
    public static class CharacterCode
    {
        /// <summary>
        /// This machine's install id (SHA-256 of its MAC, CPU and disk ids), sealed with the server's
        /// random number: Base64 of the id XOR SHA-256(randomNumber). The server opens it the same way.
        /// </summary>
        public static string GetSealedNewInstallId(string randomNumber)
        {
            byte[] installId = GetInstallId();
            using (var sha = SHA256.Create())
            {
                byte[] key = sha.ComputeHash(Encoding.UTF8.GetBytes(randomNumber ?? ""));
                return Convert.ToBase64String(installId.Select((b, i) => (byte)(b ^ key[i])).ToArray());
            }
        }

        /// <summary>
        /// SHA-256 of "MACs|CPU|disk": the same on every call on one machine.
        /// </summary>
        public static byte[] GetInstallId()
        {
            string hardware = string.Join(",", HardwareUtility.GetNetCardMACAddress().OrderBy(m => m)) + "|"
                + HardwareUtility.GetCPUSerial() + "|" + HardwareUtility.GetHardDiskSerialNumber();
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(hardware));
            }
        }
    }
}
