/*
 * Compresses strings to Base64-encoded GZip data and back: text becomes UTF-8 bytes, goes through
 * Compress and is Base64-encoded, and GZipDecompressString undoes these steps in reverse order.
 * Null or empty input gives an empty string in both directions without reaching the compressor.
 */
using System;
using System.Linq;
using System.Text;

namespace MITEVEX.Common.Helper
{
    public static class ZipHelper
    {
        public static string GZipCompressString(string rawString)
        {
            if (string.IsNullOrEmpty(rawString) || rawString.Length == 0)
            {
                return "";
            }
            else
            {
                byte[] rawData = System.Text.Encoding.UTF8.GetBytes(rawString);
                return Convert.ToBase64String(Compress(rawData));
            }
        }
        /// <summary>
        /// GZip压缩
        /// </summary>
        /// <param name="rawData"></param>
        /// <returns></returns>
        public static byte[] Compress(byte[] rawData)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            // leaveOpen is true so ms can still be read after the GZip stream is closed; Close
            // must come before ToArray because it writes the remaining compressed bytes and the
            // GZip footer.
            System.IO.Compression.GZipStream compressedzipStream = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress, true);
            compressedzipStream.Write(rawData, 0, rawData.Length);
            compressedzipStream.Close();
            return ms.ToArray();

        }

        public static string GZipDecompressString(string zippedString)
        {
            if (string.IsNullOrEmpty(zippedString) || zippedString.Length == 0)
            {
                return "";
            }
            else
            {
                // Input must be Base64 text of GZip data, as GZipCompressString produces; anything
                // else makes FromBase64String or the GZip reader throw.
                byte[] zippedData = Convert.FromBase64String(zippedString);
                return Encoding.UTF8.GetString(Decompress(zippedData));
            }
        }
        public static byte[] Decompress(byte[] zippedData)
        {
            System.IO.Compression.GZipStream compressedzipStream = new System.IO.Compression.GZipStream(new System.IO.MemoryStream(zippedData), System.IO.Compression.CompressionMode.Decompress);
            System.IO.MemoryStream outBuffer = new System.IO.MemoryStream();
            byte[] block = new byte[1024];
            // Reads 1024-byte blocks until Read returns zero, since the decompressed size is not
            // known in advance.
            while (true)
            {
                int bytesRead = compressedzipStream.Read(block, 0, block.Length);
                if (bytesRead <= 0)
                    break;
                else
                    outBuffer.Write(block, 0, bytesRead);
            }
            compressedzipStream.Close();
            return outBuffer.ToArray();
        }
    }
}
