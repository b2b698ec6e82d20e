/*
 * Reads a stream to its end into a byte array, which HttpUtils uses for response bodies.
 */
using System.IO;

namespace TelraLia.Pub.Utils.util
{
    /// <summary>
    /// IO工具类
    /// </summary>
    public static class IOStreamUtils
    {
        /// <summary>
        /// 将输入流中的内容全部读到一个字节数组中，然后返回字节数组
        /// </summary>
        /// <param name="stream">输入流</param>        
        /// <returns></returns>
        public static byte[] ToBytes(Stream stream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] b = new byte[65536];
                int n;
                do
                {
                    // Chunks of up to 65536 bytes are copied until Read returns 0; the stream is
                    // not disposed here.
                    n = stream.Read(b, 0, 65536);
                    ms.Write(b, 0, n);
                }
                while (n > 0);

                return ms.ToArray();
            }
        }
    }
}
