/*
 * Turns a file:, data:, ftp: or http: URL into bytes or a Base64 string. The constructor parses
 * the scheme and path, ReadData fetches and caches the bytes, and ReadBase64Data derives or
 * returns the cached Base64 text. The two read methods call each other depending on the scheme.
 * HttpDownload wraps this into a one-shot call that yields null on any error.
 */
using System;
using System.IO;
using System.Net;
namespace TelraLia.Pub.WebSocketServer.util
{
    public class FileReader
    {
        /// <summary>
        /// Always one of "file", "data", "ftp" or "http" once the constructor returns.
        /// </summary>
        private String protocal = null;
        private String url = null;
        /// <summary>
        /// Byte cache; null or empty means not yet read, so a zero-length source is read again on
        /// every call.
        /// </summary>
        private byte[] data = null;
        /// <summary>
        /// Base64 cache; for data URLs it is filled by the constructor, otherwise it is computed on
        /// first request.
        /// </summary>
        private String base64Data = string.Empty;
        
        /// <summary>
        /// Scheme matching is case-sensitive and prefix-based, so "HTTP:" and "https:" are rejected
        /// with an exception.
        /// </summary>
        public FileReader(String fileUrl)
        {
            if (fileUrl.StartsWith("file:"))
            {
                this.protocal = "file";
                if (fileUrl.StartsWith("file:///"))
                {
                    this.url = fileUrl.Substring(8);
                }
                else if (fileUrl.StartsWith("file://"))
                {
                    this.url = fileUrl.Substring(7);
                }
                else
                {
                    this.url = fileUrl.Substring(5);
                }
            }
            else if (fileUrl.StartsWith("data:"))
            {
                this.protocal = "data";
                this.url = string.Empty;
                // The payload is everything after the first comma; since the URL starts with
                // "data:", the check only fails when there is no comma. The media type is ignored
                // and the payload is assumed to be Base64.
                int index = fileUrl.IndexOf(",");
                if (index <= 0)
                {
                    throw new Exception("不支持的Url协议类型");
                }
                this.base64Data = fileUrl.Substring(index + 1);
            }
            else if (fileUrl.StartsWith("ftp:"))
            {
                this.protocal = "ftp";
                this.url = fileUrl;
            }
            else if (fileUrl.StartsWith("http:"))
            {
                this.protocal = "http";
                this.url = fileUrl;
            }
            else
            {
                throw new Exception("不支持的Url协议类型");
            }
        }

        /// <summary>
        /// 下载URL的内容, 失败时返回null.
        /// </summary>
        public static byte[] HttpDownload(string url)
        {
            try
            {
                // Accepts every scheme the constructor parses, not only HTTP, and constructor
                // errors also map to null.
                return new FileReader(url).ReadData();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the cached bytes when present; otherwise fills the cache from the source chosen
        /// by the scheme.
        /// </summary>
        public byte[] ReadData()
        {
            if (this.data == null || this.data.Length == 0)
            {
                switch (this.protocal)
                {
                    case "data":
                    {
                        // Goes through ReadBase64Data, which for data URLs only returns the
                        // constructor's payload; FromBase64String throws FormatException if that
                        // text is not valid Base64.
                        String base64Data = this.ReadBase64Data();
                        this.data = Convert.FromBase64String(base64Data);
                        break;
                    }
                    case "file":
                    {
                        this.data = File.ReadAllBytes(this.url);
                        break;
                    }
                    case "ftp":
                    {
                        // Binary RETR with KeepAlive off, so the control connection is not kept
                        // after the transfer.
                        FtpWebRequest request = WebRequest.Create(this.url) as FtpWebRequest;
                        request.Method = "RETR";
                        request.UseBinary = true;
                        request.KeepAlive = false;
                        FtpWebResponse response = request.GetResponse() as FtpWebResponse;

                        using (response)
                        {
                            using (Stream stream = response.GetResponseStream())
                            {

                                using (MemoryStream mem = new MemoryStream())
                                {
                                    byte[] buffer = new byte[4096];
                                    int count = stream.Read(buffer, 0, buffer.Length);
                                    while (count > 0)
                                    {
                                        mem.Write(buffer, 0, count);
                                        count = stream.Read(buffer, 0, buffer.Length);
                                    }
                                    mem.Flush();
                                    // The memory stream must be rewound before copying its whole
                                    // length into the cache array.
                                    mem.Seek(0, SeekOrigin.Begin);
                                    this.data = new byte[mem.Length];
                                    mem.Read(this.data, 0, this.data.Length);
                                }
                            }                            
                        }                    
                        break;
                    }
                    case "http":
                    {
                        // Same buffered copy as the FTP case; GetResponse throws on HTTP error
                        // statuses, so no status check is needed here.
                        HttpWebRequest request = WebRequest.Create(this.url) as HttpWebRequest;
                        HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                        using (response)
                        {
                            using (Stream stream = response.GetResponseStream())
                            {
                                using (MemoryStream mem = new MemoryStream())
                                {
                                    byte[] buffer = new byte[4096];
                                    int count = stream.Read(buffer, 0, buffer.Length);
                                    while (count > 0)
                                    {
                                        mem.Write(buffer, 0, count);
                                        count = stream.Read(buffer, 0, buffer.Length);
                                    }
                                    mem.Flush();
                                    mem.Seek(0, SeekOrigin.Begin);
                                    this.data = new byte[mem.Length];
                                    mem.Read(this.data, 0, this.data.Length);
                                }
                            }
                        }
                        break;
                    }
                    default:
                    {
                        throw new Exception("不支持的Url协议类型");
                    }
                }
            }
            return this.data;
        }

        /// <summary>
        /// For file, ftp and http it encodes the bytes from ReadData; a zero-length source yields
        /// an empty string, which is not treated as cached.
        /// </summary>
        public String ReadBase64Data()
        {
            if (this.base64Data == null || String.Empty.Equals(this.base64Data))
            {
                switch (this.protocal)
                {
                    case "data":
                    {
                        // An empty payload, as in a URL ending in its comma, cannot be recovered,
                        // so reading stops here instead of calling ReadData, which would just
                        // return here again.
                        throw new Exception("data类型的数据错误!");
                    }
                    case "file":
                    case "ftp":
                    case "http":
                    {
                        byte[] dataArray = this.ReadData();
                        this.base64Data = Convert.ToBase64String(dataArray);
                        break;
                    }
                    default:
                    {
                        throw new Exception("不支持的Url协议类型");
                    }
                }
            }
            return this.base64Data;
        }        
    }
}
