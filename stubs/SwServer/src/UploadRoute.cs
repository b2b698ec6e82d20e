// Stand-in for the file server's upload API, as the upload clients speak it (009
// TelraLia.Plugin.FileUpload.fileupload.FileUpload, 020 MITEVEX.Imp.FileUpload): everything in headers,
// text headers as GBK bytes read as ISO-8859-1.
//   fn=1001 upload: filename, oriFileName, hash (SHA-1 hex of the whole file), replace, sysname,
//           datasize, filesize, offset; body = the file's bytes from offset.
//   fn=1004 offset: filename, hash; answers in "count" how many bytes of that file it already holds.
//   Answers: retcode ("000" = success), retmessage, retFileId.
// Files are stored as data\upload\<sysname>\<filename> (no filename: <SHA-1><extension of oriFileName>);
// an unfinished upload is kept as data\part\<SHA-1> until the rest arrives.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace SwServer
{
    public static class UploadRoute
    {
        private static readonly Encoding Gbk = Encoding.GetEncoding("GBK");

        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        private static readonly object sync = new object();

        private static string UploadDir
        {
            get { return Path.Combine(HttpServer.DataDir, "upload"); }
        }

        private static string PartDir
        {
            get { return Path.Combine(HttpServer.DataDir, "part"); }
        }

        public static void Handle(HttpContext context)
        {
            string fn = context.Request.Headers["fn"] ?? context.Request.QueryString["fn"];
            if ("1001".Equals(fn))
            {
                Upload(context);
            }
            else if ("1004".Equals(fn))
            {
                Offset(context);
            }
            else
            {
                Answer(context, "fn=" + fn, "009", "未知的功能编码:" + fn, null, null);
            }
        }

        /// <summary>
        /// fn=1004: the bytes already received of an unfinished upload of the same content.
        /// </summary>
        private static void Offset(HttpContext context)
        {
            string hash = Hash(context.Request);
            string line = "fn=1004 filename=" + Header(context.Request, "filename") + " hash=" + hash;
            if (hash == null)
            {
                Answer(context, line, "001", "参数错误:hash", null, 0);
                return;
            }
            long count = 0;
            lock (sync)
            {
                FileInfo part = new FileInfo(Path.Combine(PartDir, hash));
                if (part.Exists)
                {
                    count = part.Length;
                }
            }
            Answer(context, line, "000", "成功", null, count);
        }

        /// <summary>
        /// fn=1001: appends the body at offset; once the whole file is there and its SHA-1 matches,
        /// stores it under its name.
        /// </summary>
        private static void Upload(HttpContext context)
        {
            HttpRequest request = context.Request;
            string sysname = Header(request, "sysname");
            string filename = Header(request, "filename");
            string hash = Hash(request);
            string line = string.Format("fn=1001 sysname={0} filename={1} offset={2} datasize={3} filesize={4}",
                sysname, filename, request.Headers["offset"], request.Headers["datasize"], request.Headers["filesize"]);

            long filesize, offset;
            if (hash == null || !long.TryParse(request.Headers["filesize"], out filesize)
                || !long.TryParse(request.Headers["offset"], out offset) || offset < 0 || offset > filesize)
            {
                Answer(context, line, "001", "参数错误:hash、filesize、offset", null, null);
                return;
            }

            string name = string.IsNullOrEmpty(filename) ? hash + Path.GetExtension(Header(request, "oriFileName") ?? "") : filename;
            string target = TargetPath(sysname, name);
            if (target == null)
            {
                Answer(context, line, "002", "非法的系统名或文件名:" + sysname + "/" + name, null, null);
                return;
            }

            lock (sync)
            {
                if (File.Exists(target) && !"Y".Equals(Header(request, "replace"), StringComparison.OrdinalIgnoreCase))
                {
                    Answer(context, line, "000", "文件已存在,未替换", Sha1(target), null);
                    return;
                }

                string part = Path.Combine(PartDir, hash);
                long have = File.Exists(part) ? new FileInfo(part).Length : 0;
                if (offset != 0 && offset != have)
                {
                    Answer(context, line, "003", "续传偏移量不符,服务器已接收" + have + "字节", null, null);
                    return;
                }

                Directory.CreateDirectory(PartDir);
                long total;
                using (FileStream output = new FileStream(part, offset == 0 ? FileMode.Create : FileMode.Append, FileAccess.Write))
                {
                    total = offset + Copy(request.InputStream, output);
                }
                if (total < filesize)
                {
                    Answer(context, line, "004", "文件未传完,已接收" + total + "字节", null, null);
                    return;
                }
                if (total > filesize || !hash.Equals(Sha1(part)))
                {
                    File.Delete(part);
                    Answer(context, line, "005", "文件校验失败", null, null);
                    return;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Delete(target);
                File.Move(part, target);
                Answer(context, line + " -> " + target, "000", "上传成功", hash, null);
            }
        }

        /// <summary>
        /// Copies the body chunk by chunk, each chunk written through at once, so that what arrived
        /// before a broken connection stays for the resume. Returns the bytes copied.
        /// </summary>
        private static long Copy(Stream input, FileStream output)
        {
            byte[] buffer = new byte[65536];
            long copied = 0;
            try
            {
                int n;
                while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, n);
                    output.Flush();
                    copied += n;
                }
            }
            catch (Exception e)
            {
                HttpServer.Log("upload interrupted after {0} bytes: {1}", copied, e.Message);
            }
            return copied;
        }

        /// <summary>
        /// data\upload\sysname\name, or null when either part would leave that folder.
        /// </summary>
        private static string TargetPath(string sysname, string name)
        {
            if (string.IsNullOrEmpty(sysname) || string.IsNullOrEmpty(name))
            {
                return null;
            }
            string root = Path.GetFullPath(UploadDir) + Path.DirectorySeparatorChar;
            string sysRoot = Path.GetFullPath(Path.Combine(root, sysname.Replace('\\', '/'))) + Path.DirectorySeparatorChar;
            string path = Path.GetFullPath(Path.Combine(sysRoot, name.Replace('\\', '/')));
            return sysRoot.StartsWith(root) && sysRoot.Length > root.Length && path.StartsWith(sysRoot) ? path : null;
        }

        private static void Answer(HttpContext context, string line, string retcode, string retmessage, string fileId, long? count)
        {
            HttpServer.Log("{0} -> {1} {2}", line, retcode, retmessage);
            HttpResponse response = context.Response;
            response.AddHeader("retcode", retcode);
            response.AddHeader("retmessage", Latin1.GetString(Gbk.GetBytes(retmessage)));
            if (fileId != null)
            {
                response.AddHeader("retFileId", fileId);
            }
            if (count != null)
            {
                response.AddHeader("count", count.ToString());
            }
        }

        private static string Header(HttpRequest request, string name)
        {
            string value = request.Headers[name];
            return value == null ? null : Gbk.GetString(Latin1.GetBytes(value));
        }

        /// <summary>
        /// The "hash" header in lower case, or null if it is not a SHA-1 hex string.
        /// </summary>
        private static string Hash(HttpRequest request)
        {
            string hash = (request.Headers["hash"] ?? "").Trim().ToLowerInvariant();
            return Regex.IsMatch(hash, "^[0-9a-f]{40}$") ? hash : null;
        }

        private static string Sha1(string path)
        {
            using (SHA1 sha1 = SHA1.Create())
            using (FileStream input = File.OpenRead(path))
            {
                return BitConverter.ToString(sha1.ComputeHash(input)).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
