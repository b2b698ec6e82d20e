using System.Text;

namespace TelraLia.Pub.Utils.util
{
    /// <summary>
    /// 分块传输的校验码: 数据按UTF-8编码后的CRC-16/CCITT-FALSE(多项式0x1021, 初值0xFFFF),
    /// 以4位大写十六进制表示. 浏览器端须用同样的算法.
    /// </summary>
    public static class DIGEST
    {
        public static string CheckCode(string data)
        {
            ushort crc = 0xFFFF;
            // Null is hashed as empty, giving "FFFF".
            foreach (var b in Encoding.UTF8.GetBytes(data ?? string.Empty))
            {
                // The byte enters the high half: MSB-first, no reflection, no final XOR.
                crc ^= (ushort)(b << 8);
                for (var i = 0; i < 8; i++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc.ToString("X4");
        }
    }
}
