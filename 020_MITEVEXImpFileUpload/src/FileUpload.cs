/*
 * Uploads files from a local directory to a remote service and reports each outcome as a JObject
 * with Result, Data and Error members. BatchUpload walks a list of file names, calling Upload up
 * to three times per file, and sorts the per-file entries into Data or Error. Upload hashes the
 * file with SHA-1, asks GetOffset where to resume for files of 4 MiB or more, then streams the
 * remaining bytes with request headers. Both network calls go through one lazily resolved,
 * statically cached communication service, and server replies are read from response headers
 * copied into a context dictionary.
 */
namespace MITEVEX.Imp.FileUpload
{
    using Microsoft.SW.Common.LoggerUtility;
    using Newtonsoft.Json.Linq;
    using Microsoft.Practices.ServiceLocation;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using MITEVEX.Interface;
    using System.Linq;


    public class FileUpload
    {
        /// <summary>
        /// Filled by MEF composition when the class takes part in it; otherwise stays null until
        /// the property below resolves it.
        /// </summary>
        [Import("CommunicationService", typeof(ICommunicationService))]
        private static ICommunicationService _communicationService;

        /// <summary>
        /// Returns the imported instance if present, else looks it up once by the name
        /// "CommunicationService" and caches it in the static field, so every later call shares
        /// that instance.
        /// </summary>
        private static ICommunicationService communicationService
        {
            get
            {
                if (_communicationService == null)
                {
                    _communicationService = ServiceLocator.Current.GetInstance<ICommunicationService>("CommunicationService");
                }
                return _communicationService;
            }
            set
            {
                _communicationService = value;
            }
        }

        /// <summary>
        /// Returns Result true only when every file succeeds. The whole per-file array goes into
        /// Data on full success, or into Error (successful entries included) if any file failed,
        /// and the other member is an empty array.
        /// </summary>
        public static JObject BatchUpload(string systemId, string assono, string replace, string filePath, List<string> fileNames)
        {
            JObject retObj = new JObject();
            retObj["assono"] = assono;
            retObj["sysname"] = systemId;
            retObj["filePath"] = filePath;

            LogHelper.Log<FileUpload>(string.Format("BatchUpload->批量上传:{0}目录下的{1}", filePath, fileNames == null ? "null" : string.Join(",", fileNames)));

            // A null or empty list skips all uploads and falls through to a Result false reply
            // holding one error message.
            if (fileNames != null && fileNames.Count > 0)
            {

                JArray uploadArray = new JArray();
                bool flag = true;
                foreach (string fileName in fileNames)
                {
                    // Each file gets at most three attempts; a success breaks out early, so a file
                    // is never listed twice.
                    for (int i = 0; i < 3; i++)
                    {
                        JObject uploadResult = Upload(systemId, assono, filePath, fileName, replace);
                        // Convert.ToBoolean of a missing Result token yields false, so replies
                        // without Result, such as the file-not-found object from Upload, count as
                        // failures and are retried.
                        if (Convert.ToBoolean(uploadResult["Result"]))
                        {
                            LogHelper.Log<FileUpload>(string.Format("BatchUpload->文件:{0}第{1}次上传成功.", fileName, i + 1), LogCategory.Information);
                            // Data[0] here is the "retcode:retmessage" string that Upload builds,
                            // e.g. "000:" followed by the server message.
                            uploadArray.Add(new JObject { { "fileName", fileName },
                                                          { "status","4" },
                                                          { "pdfInfo",uploadResult["Data"][0]}
                            });
                            break;
                        }
                        else
                        {
                            // Only the third failure is recorded and clears the batch flag; the
                            // first two only log a retry.
                            if (i == 2)
                            {
                                flag = false;
                                LogHelper.Log<FileUpload>(string.Format("BatchUpload->文件:{0}第{1}次上传失败!,返回信息{2}", fileName, i + 1, uploadResult.ToString()), LogCategory.Error);
                                JToken error = uploadResult["Error"];
                                uploadArray.Add(new JObject { { "fileName", fileName },
                                                              { "status","-4" },
                                                              { "pdfInfo", error is JArray && error.HasValues ? error[0] : (uploadResult["pdfInfo"] ?? error)}
                                });

                            }
                            else
                            {
                                LogHelper.Log<FileUpload>(string.Format("BatchUpload->文件:{0}第{1}次重试!,返回信息{2}", fileName, i + 1, uploadResult.ToString()), LogCategory.Stop);
                            }
                        }
                    }
                }

                retObj["Result"] = flag;
                if (flag)
                {
                    retObj["Data"] = uploadArray;
                    retObj["Error"] = new JArray();
                }
                else
                {
                    retObj["Error"] = uploadArray;
                    retObj["Data"] = new JArray();
                }
                LogHelper.Log<FileUpload>(string.Format("BatchUpload->最终返回:{0}", retObj.ToString()));
                return retObj;
            }
            else
            {
                retObj["Result"] = false;
                var errors = new JArray();
                retObj["Error"] = errors;
                retObj["Data"] = new JArray();
                errors.Add("调用错误,传入的fileNames为null或为空白数组.");
                LogHelper.Log<FileUpload>(string.Format("BatchUpload->最终返回:{0}", retObj.ToString()));
                return retObj;
            }
        }

        /// <summary>
        /// Returns Result true only when the response header retcode equals "000"; a missing file
        /// or a negative offset returns a status -4 object with no Result member instead.
        /// </summary>
        public static JObject Upload(string systemId, string assono, string filePath, string fileName, string replace)
        {
            JObject retObj = new JObject();
            // Ensures a trailing backslash so the path and name can be joined by plain
            // concatenation.
            filePath = filePath.EndsWith("\\") ? filePath : filePath + "\\";
            LogHelper.Log<FileUpload>(string.Format("Upload->文件上传,{0}{1}", filePath, fileName));
            FileInfo uploadFile = new FileInfo(filePath + fileName);
            if (!uploadFile.Exists)
            {
                return new JObject { { "fileName", fileName },
                                     { "status","-4" },
                                     { "pdfInfo","未找到文件!"}
                };
            }
            StringBuilder hashString = new StringBuilder();
            // The digest is written as lowercase two-digit hex per byte, giving a 40-character
            // hash for SHA-1's 20 bytes; the same string goes to GetOffset and to the upload
            // headers.
            SHA1 sha1 = new SHA1CryptoServiceProvider();
            using (FileStream fileStream = uploadFile.OpenRead())
            {
                byte[] sha1Bytes = sha1.ComputeHash(fileStream);
                for (int i = 0; i < sha1Bytes.Length; i++)
                {
                    hashString.Append(sha1Bytes[i].ToString("x2"));
                }
            }

            // Encodes the name as GBK bytes and reads them back as ISO-8859-1, which maps each
            // byte to one character, so the header value carries the GBK bytes one-for-one.
            string filename = Encoding.GetEncoding("ISO-8859-1").GetString(Encoding.GetEncoding("GBK").GetBytes(fileName));
            // Files under 4194304 bytes (4 MiB) always start from zero; larger ones ask the
            // server. For a 10,000,000-byte file with offset 4,194,304, datasize becomes
            // 5,805,696.
            int uploadOffset = uploadFile.Length < 4194304L ? 0 : GetOffset(systemId, filePath, filename, hashString.ToString());
            // GetOffset returns -1 when the reply lacks retcode or retmessage; that ends this
            // attempt without sending data.
            if (uploadOffset < 0)
            {
                return new JObject { { "fileName", fileName },
                                     { "status","-4" },
                                     { "pdfInfo","获取偏移量失败,接口被重定向!"}
                };
            }
            // datasize is the byte count actually sent after seeking, while filesize is the full
            // length.
            Dictionary<string, string> httpHeaders = new Dictionary<string, string>
            {
                { "fn", "1001" },
                { "filename", filename },
                { "hash", hashString.ToString() },
                { "replace", replace },
                { "sysname", systemId },
                { "datasize", (uploadFile.Length - uploadOffset).ToString() },
                { "filesize", uploadFile.Length.ToString() },
                { "offset", uploadOffset.ToString() }
            };
            LogHelper.Log<FileUpload>(string.Format("Upload->协议头Headers: name:{0} | hash:{1} | sysname:{2} | filesize:{3} | offset:{4}", filename, hashString.ToString(), systemId, uploadFile.Length, uploadOffset));
            var context = new Dictionary<string, string>();
            try
            {
                using (FileStream fileStream = uploadFile.OpenRead())
                {
                    // A resumed upload sends only the bytes after the offset the server holds.
                    fileStream.Seek(uploadOffset, SeekOrigin.Begin);
                    // The response stream is disposed at once unread; the results arrive through
                    // headers that Send places in context.
                    using (var stream = communicationService.Send<Stream>(systemId, "SW.Imp.FileUpload", fileStream, httpHeaders, ref context)) { }
                }
                LogHelper.Log<FileUpload>(string.Format("Upload->Upload的返回值为(通过Response Header):{0}", context.ToString()));
                // Missing headers become null, so the stored text can read ":" alone and the call
                // counts as failed.
                string retCode = context.ContainsKey("retcode") ? context["retcode"] : null;
                string retMsg = context.ContainsKey("retmessage") ? context["retmessage"] : null;
                var jarr = new JArray();
                jarr.Add(retCode + ":" + retMsg);
                if ("000".Equals(retCode))
                {
                    retObj["Result"] = true;
                    retObj["Data"] = jarr;
                    retObj["Error"] = new JArray();
                }
                else
                {
                    retObj["Result"] = false;
                    retObj["Error"] = jarr;
                    retObj["Data"] = new JArray();
                }
                LogHelper.Log<FileUpload>(string.Format("Upload->最终返回:{0}", retObj.ToString()));
                return retObj;
            }
            catch (Exception exception)
            {
                LogHelper.Log<FileUpload>(string.Format("Upload->Upload报错(Exception):{0}", exception.Message), LogCategory.Exception);
                retObj["Result"] = false;
                retObj["Error"] = exception.Message;
                return retObj;
            }

        }
        /// <summary>
        /// Sends an empty body with only name, hash and system headers and returns the server's
        /// count header as the resume offset.
        /// </summary>
        private static int GetOffset(string systemId, string filePath, string fileName, string hash)
        {
            Dictionary<string, string> httpHeaders = new Dictionary<string, string>
            {
                { "fn", "1004" },
                { "filename", fileName },
                { "hash", hash },
                { "sysname", systemId }
            };

            LogHelper.Log<FileUpload>(string.Format("GetOffset->获取偏移量:filename:{0}|hash:{1}|sysname:{2}", fileName, hash, systemId));
            var context = new Dictionary<string, string>();
            try
            {
                using (var stream = communicationService.Send<Stream>(systemId, "SW.Imp.FileUpload", new byte[] { }, httpHeaders, ref context)) { }
                LogHelper.Log<FileUpload>(string.Format("GetOffset->fn:1004的返回值为(通过Response Header):{0}", context.ToString()));
                string retCode = context.ContainsKey("retcode") ? context["retcode"] : null;
                string retMsg = context.ContainsKey("retmessage") ? context["retmessage"] : null;
                // A missing count header means offset 0 as long as retcode and retmessage are both
                // present.
                string retNum = context.ContainsKey("count") ? context["count"] : "0";
                if (retCode == null || retMsg == null)
                    return -1;
                else
                    return Convert.ToInt32(retNum);
            }
            catch (Exception e)
            {
                LogHelper.Log<FileUpload>(string.Format("GetOffset->报错(Exception):{0}", e.Message), LogCategory.Exception);
                return 0;
            }
        }
    }
}
