/*
 * Drives a batch upload of local files to an HTTP file server, using the FileBatchUpload form's
 * binding lists as the pending queue, the finished list and the error list. Callers add entries
 * with addFileInfo and then call startUpload. startUpload walks the pending list and computes a
 * SHA-1 hash of each file. For files of at least 4 MiB it asks GetOffset how many bytes the server
 * already holds, then streams the remaining bytes in one POST. Each outcome is written onto the
 * entry, and the form is asked to move the entry to the finished list, the error list or the end
 * of the queue. A 500 ms timer repaints the form, and the uploadLock flag turns away a second
 * startUpload call while one is running.
 */
using TelraLia.Plugin.FileUpload.entity;
using TelraLia.Plugin.FileUpload.form;
using TelraLia.Pub.Utils.cache;
using TelraLia.Pub.Utils.helper;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace TelraLia.Plugin.FileUpload.fileupload
{
    /// <summary>
    /// 文件批量上传类
    /// </summary>
    public class FileUpload
    {
        /// <summary>
        /// 当前正在上传的文件
        /// </summary>
        private FileUploadEntity currFileUpload = null;
        /// <summary>
        /// 上传文件过程中的锁定
        /// </summary>
        private volatile bool uploadLock = false;
        /// <summary>
        /// Shared by every instance; each log line passes the calling method so entries can be
        /// traced to their source.
        /// </summary>
        static LoggerHelper logger = new LoggerHelper("FileUpload");
        /// <summary>
        /// 状态刷新定时器
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer(500);

        /// <summary>
        /// The refresh timer is started here, so the form begins repainting every 500 ms as soon as
        /// an instance exists, whether or not an upload is running.
        /// </summary>
        public FileUpload()
        {
            // Elapsed is raised on a thread-pool thread, so the repaint must be marshalled onto
            // the main form's UI thread.
            this.timer.Elapsed += delegate
            {
                FileUploadForm form = (FileUploadForm)FormStaticCache.GetForm("FileBatchUpload");
                    // When no FileBatchUpload form is cached, the tick does nothing. Invoke blocks
                    // the timer thread until Refresh has run on the UI thread.
                    if (form != null)FormStaticCache.mainForm.Invoke(new Action<Object>(o =>
                    {
                        form.Refresh();
                    }), new object[] { null });
            };
            this.timer.Start();
        }

        /// <summary>
        /// 上传文件（外部调用）
        /// </summary>
        /// <param name="file">文件放入列表等待上传</param>
        /// <returns></returns>
        public bool addFileInfo(FileUploadEntity file)
        {
            try
            {
                // If the form is not cached, the call on the next line throws, and the catch below
                // reports the failure as false.
                FileUploadForm form = (FileUploadForm)FormStaticCache.GetForm("FileBatchUpload");
                // The form's pending list is the only queue; startUpload later reads entries back
                // from it by index.
                form.AddUploadFile(file);
                logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "加入文件:" + file.filePath);
                return true;
            }
            catch (Exception e)
            {
                // Any exception, including a missing form, is logged and turned into a false
                // return rather than propagated.
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "错误加入文件失败:" + file.filePath, e);
                return false;
            }
        }

        /// <summary>
        /// 获取上传错误文件数
        /// </summary>
        /// <returns></returns>
        public int GetErrFileCount()
        {
            FileUploadForm form = (FileUploadForm)FormStaticCache.GetForm("FileBatchUpload");
            // The error list's count is used directly, so a missing form throws here rather than
            // returning zero.
            return form.fileErrBindingSource.Count;
        }

        /// <summary>
        /// 获取已处理（含上传成功和失败）的文件数
        /// </summary>
        /// <returns></returns>
        public int GeFinishedFileCount()
        {
            FileUploadForm form = (FileUploadForm)FormStaticCache.GetForm("FileBatchUpload");
            return form.fileFinishedBindingSource.Count;
        }


        /// <summary>
        /// 查找已处理列表中的指定记录
        /// </summary>
        /// <param name="file">加入上传列表的记录</param>
        /// <returns></returns>
        public FileUploadEntity FindFinishedFileEntity(FileUploadEntity file, int deep)
        {
            // A non-positive search depth means no entries are examined.
            if (deep <= 0) return null;
            FileUploadForm form = (FileUploadForm)FormStaticCache.GetForm("FileBatchUpload");
            // Scans backwards over at most the last deep entries. With Count 10 and deep 3 the
            // indices are 9, 8 and 7. With deep 50 and Count 10 the i >= 0 guard stops the scan at
            // index 0.
            for (int i = form.fileFinishedBindingSource.Count - 1; i >= form.fileFinishedBindingSource.Count - deep && i >= 0; i--)
            {
                FileUploadEntity tmpFile = (FileUploadEntity)form.fileFinishedBindingSource[i];
                // Matches by reference, so only the same entry object that was queued is found,
                // not an equal copy.
                if (tmpFile == file) return tmpFile;
            }

            return null;
        }


        /// <summary>
        /// 查找失败列表中的指定记录
        /// </summary>
        /// <param name="file">加入上传列表的记录</param>
        /// <returns></returns>
        public FileUploadEntity FindErrFileEntity(FileUploadEntity file, int deep)
        {
            if (deep <= 0) return null;
            FileUploadForm form = (FileUploadForm)FormStaticCache.GetForm("FileBatchUpload");
            // Same backward window as the finished-list search: the last deep entries of the error
            // list, newest first.
            for (int i = form.fileErrBindingSource.Count - 1; i >= form.fileErrBindingSource.Count - deep && i >= 0; i--)
            {
                FileUploadEntity tmpFile = (FileUploadEntity)form.fileErrBindingSource[i];
                // Reference comparison again; the returned object is the argument itself when
                // found.
                if (tmpFile == file) return tmpFile;
            }

            return null;
        }

        /// <summary>
        /// 开始上传
        /// </summary>
        public int startUpload()
        {
            FileUploadForm form = (FileUploadForm)FormStaticCache.GetForm("FileBatchUpload");

            //上传队列为空
            if (uploadLock || form.fileUploadingBindingSource.Count == 0)
            {
                // Returns 1 when another call already holds the lock or nothing is queued; 0 and
                // -1 are kept for runs that actually processed the queue.
                return 1;
            }
            //处理标识
            bool resultFlag = true;
            try
            {
                // Set inside try so the finally block always clears it, even if an exception
                // escapes the loop.
                uploadLock = true;

                //开始上传并删除已成功的文件
                int i = 0;

                // Count is read on every pass because the form's Move calls change the pending
                // list while the loop runs.
                while (form.fileUploadingBindingSource.Count > i)
                {
                    FileUploadEntity file = (FileUploadEntity)form.fileUploadingBindingSource[i];
                    // A null entry ends the whole run, not just this item.
                    if (file == null) break;
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "上传文件:" + file.filePath + "| status:" + file.status);
                    // Entries with this status are stepped over and stay in the pending list; i is
                    // advanced so the loop does not revisit them.
                    if (file.status == "传输出错")
                    {
                        i++;
                        logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "传输出错,跳过:" + file.filePath);
                        continue;
                    }

                    // Records the entry being transferred in instance state, so it stays set after
                    // the run ends.
                    currFileUpload = file;

                    //http://ip:port/upload/uploadApi?fn=1001
                    string uploadServerUrl = file.uploadUrl.Trim();

                    // The URL must be absolute; a malformed uploadUrl throws here, outside the
                    // inner try, and leaves the method after finally releases the lock.
                    Uri uri = new Uri(uploadServerUrl);
                    //权限验证Cookie
                    CookieContainer cookieContainer = new CookieContainer();

                    // Normalises the cookie string. For example, ";JSESSIONID=abc; k=a=b;" becomes
                    // "JSESSIONID=abc; k=a=b" before splitting.
                    string cookies = file.cookies ?? String.Empty;
                    if (cookies.StartsWith(";")) cookies = cookies.Substring(1);
                    if (cookies.EndsWith(";")) cookies = cookies.Substring(0, cookies.Length - 1);
                    if (cookies != null && !String.IsNullOrEmpty(cookies))
                    {
                        //验证JSESSIONID
                        string[] cookieArray = cookies.Split(';');
                        foreach (string cookieStr in cookieArray)
                        {
                            // Splits on the first '=' only, so "k=a=b" yields name k and value
                            // "a=b". Pieces without '=' are dropped silently.
                            string[] temp = cookieStr.Trim().Split(new char[] { '=' }, 2);
                            if (temp.Length == 2)
                            {
                                Cookie cookie_JSESSIONID = new Cookie(temp[0].Trim(), temp[1].Trim());
                                // Each cookie is scoped to the upload host so the CookieContainer
                                // attaches it to both the offset and upload requests.
                                cookie_JSESSIONID.Domain = uri.Host;
                                cookieContainer.Add(cookie_JSESSIONID);
                            }
                        }
                    }
                    else
                    {
                        // An entry with no cookies is not sent. It stays in the pending list and i
                        // moves past it.
                        logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "未传入任何验证权限相关的信息!");
                        i++;
                        continue;
                    }

                    try
                    {
                        //文件校验码
                        StringBuilder stringBuilder = new StringBuilder();
                        //文件信息
                        FileInfo fi = new FileInfo(file.filePath);
                        // The file is opened once for hashing and again later for sending, so it
                        // must remain readable between the two opens.
                        using (FileStream inputStream = fi.OpenRead())
                        {
                            var SHA1CryptoServiceProvider = new System.Security.Cryptography.SHA1CryptoServiceProvider();
                            var hash = SHA1CryptoServiceProvider.ComputeHash(inputStream);//计算指定Stream 对象的哈希值
                            for (var index = 0; index < hash.Length; index++)
                            {
                                // Two lowercase hex digits per byte give the 40-character SHA-1
                                // string sent as the hash header.
                                stringBuilder.Append(hash[index].ToString("x2"));//转为16进制
                            }
                        }

                        // Start time and status are set before the offset request, so later
                        // failure branches overwrite a status that is already "10".
                        file.startTime = DateTime.Now;
                        file.status = "10";
                        // Encodes the name as GBK bytes and reinterprets each byte as one
                        // ISO-8859-1 character. Non-ASCII names therefore travel through HTTP
                        // headers byte for byte, and the server must reverse the mapping.
                        String fileName = Encoding.GetEncoding("ISO-8859-1").GetString(Encoding.GetEncoding("GBK").GetBytes(file.fileName));
                        String oriFileName = Encoding.GetEncoding("ISO-8859-1").GetString(Encoding.GetEncoding("GBK").GetBytes(System.IO.Path.GetFileName(file.filePath)));

                        //请求偏移量
                        int offset = GetOffset(file, cookieContainer, fi, fileName, stringBuilder.ToString());
                        if(offset < 0)
                        {
                            //跳转到登录接口
                            logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "上传文件:" + file.filePath + "| status:" + file.status + " 失败:获取偏移量接口调用被转向了登录页!");
                            file.status = "-20";
                            file.msg = "登录认证失败:获取偏移量接口调用被转向了登录页!";
                            file.finishTime = DateTime.Now;
                            // i is not advanced after MoveToErr, so the next pass reads whatever
                            // entry the form leaves at index i.
                            form.MoveToErr(i);//移动到错误列表
                            continue;
                        }

                        // A separate request from the offset query, on the same URL, sharing the
                        // same cookie container.
                        HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uploadServerUrl);
                        httpWebRequest.Method = "POST";
                        //权限
                        httpWebRequest.CookieContainer = cookieContainer;
                        //功能编码
                        httpWebRequest.Headers.Add("fn", "1001");
                        // Sets the process-wide TLS protocol set before the request stream is
                        // opened, enabling TLS 1.0, 1.1 and 1.2 for all later connections.
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls;
                        //文件服务器存储文件名全路径
                        httpWebRequest.Headers.Add("filename", fileName);
                        //本地文件全名
                        httpWebRequest.Headers.Add("oriFileName", oriFileName);
                        //校验码
                        httpWebRequest.Headers.Add("hash", stringBuilder.ToString());
                        //是否存档:Y/N默认N
                        httpWebRequest.Headers.Add("isSaveExp", file.isSaveExp);
                        //上传后是否替换同名文件:默认 N
                        httpWebRequest.Headers.Add("replace", file.replace);

                        //一个上传批次的批次号
                        httpWebRequest.Headers.Add("sysname", file.sysname);
                        //本次传输的数据长度
                        httpWebRequest.Headers.Add("datasize", (fi.Length - offset) + "");
                        //文件总长度
                        httpWebRequest.Headers.Add("filesize", fi.Length + "");
                        //续传的偏移量
                        httpWebRequest.Headers.Add("offset", "" + offset);

                        //ContentLength是指HttpWebRequest请求头ContentType中Content-Length的信息
                        httpWebRequest.ContentLength = fi.Length - offset;
                        logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "httpWebRequest.Headers:path:" + fileName + "| hash:" + stringBuilder.ToString() + "| sysname:" + file.sysname + "| offset:" + offset + "| fileName:" + file.fileName + "| oriFileName:" + Path.GetFileName(file.filePath) + "| isSaveExp:" + file.isSaveExp);

                        //每次发送数据包
                        byte[] bytes = new byte[204800];

                        //使用HttpWebRequest.GetRequestStream 相当于get数据流
                        Stream upLoadStream = httpWebRequest.GetRequestStream();

                        //创建本地文件流
                        using (FileStream localFileStream = fi.OpenRead())
                        {
                            //设置偏移量
                            if (offset > 0)
                            {
                                // Skips the bytes the server already holds by reading them into a
                                // throwaway buffer, so the copy loop starts at the offset.
                                byte[] buff = new byte[offset];
                                localFileStream.Read(buff, 0, offset);
                            }

                            //写入文件内容
                            int bufferSize = localFileStream.Read(bytes, 0, bytes.Length);
                            while (bufferSize > 0)
                            {
                                upLoadStream.Write(bytes, 0, bufferSize);
                                // finishSize grows by each chunk written, which the timer-driven
                                // form refresh can show as progress.
                                file.finishSize += bufferSize;
                                bufferSize = localFileStream.Read(bytes, 0, bytes.Length);
                            }
                        }

                        //获取响应结果(用完即关闭,释放连接)
                        using HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse();
                        // Only a 200 reply is examined for retcode; any other status that comes
                        // back as a response object sends the entry to the end of the queue.
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            //文件服务器返回标识
                            String retCode = response.Headers["retcode"];
                            //文件服务器返回信息
                            String retMessage = response.Headers["retmessage"];
                            // A 200 reply without retcode or retmessage headers is treated as a
                            // redirect page, and its body is read to decide which error to record.
                            if (retCode == null || retMessage == null)
                            {
                                //传输正常返回的标识retcode,和retmessage头信息丢失，需要查看返回信息了.

                                using (MemoryStream mem = new MemoryStream())
                                {
                                    byte[] buff = new byte[20480];
                                    Stream fs = response.GetResponseStream();
                                    int r = fs.Read(buff, 0, buff.Length);
                                    while (r > 0)
                                    {
                                        mem.Write(buff, 0, r);
                                        r = fs.Read(buff, 0, buff.Length);
                                    }
                                    mem.Flush();
                                    byte[] returnBuff = mem.ToArray();
                                    String redirectUrl = Encoding.UTF8.GetString(returnBuff);
                                    // The body is searched for a quoted path starting with
                                    // /cas/login, which is taken to mean a login page; any other
                                    // body is recorded as an unknown page.
                                    if (redirectUrl != null && redirectUrl.Contains("\"/cas/login"))
                                    {
                                        //跳转到登录接口
                                        logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "上传文件:" + file.filePath + "| status:" + file.status + " 失败:上传接口调用被转向了登录页!");
                                        file.status = "-20";
                                        file.msg = "登录认证失败:上传接口调用被转向了登录页!";
                                        file.finishTime = DateTime.Now;
                                        form.MoveToErr(i);//移动到错误列表
                                    }
                                    else
                                    {
                                        file.status = "-30";
                                        logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "上传文件:" + file.filePath + "| status:" + file.status + " 失败:上传接口调用被转向了未知的页面!");
                                        logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "上传文件,返回页面:" + redirectUrl);
                                        file.msg = "失败:上传接口调用被转向了未知的页面!";
                                        file.finishTime = DateTime.Now;
                                        form.MoveToErr(i);//移动到错误列表
                                    }
                                }

                            }
                            else
                            {
                                // Reverses the header encoding: the ISO-8859-1 characters are
                                // turned back into bytes and decoded as GBK.
                                retMessage = Encoding.GetEncoding("GBK").GetString(Encoding.GetEncoding("ISO-8859-1").GetBytes(retMessage));
                                // Only retcode "000" counts as success. Any other code, including
                                // an empty one, goes to the error list with the server's message.
                                if ("000".Equals(retCode))
                                {
                                    String retFileId = response.Headers["retFileId"];
                                    // Uses the same GBK round trip as retmessage, for a
                                    // server-assigned identifier that may contain non-ASCII text.
                                    retFileId = Encoding.GetEncoding("GBK").GetString(Encoding.GetEncoding("ISO-8859-1").GetBytes(retFileId));

                                    logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "上传文件:" + file.filePath + "| status:" + file.status + " 成功!");
                                    //成功，移动到成功列表
                                    file.status = "30";
                                    file.msg = retMessage;
                                    file.finishTime = DateTime.Now;
                                    file.fileId = retFileId;
                                    // The entry is moved before the optional delete, so a failed
                                    // delete only adds a log line and does not change the entry's
                                    // status.
                                    form.MoveToFinish(i);
                                    // Local deletion happens only when del is "Y", compared
                                    // case-insensitively, and only after a successful upload.
                                    if ("Y".Equals(file.del, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        //删除原文件
                                        try
                                        {
                                            File.Delete(file.filePath);
                                        }
                                        catch (Exception e)
                                        {
                                            logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "上传文件,删除文件报错:" + file.filePath + "| status:" + file.status + " .异常:", e);
                                        }
                                    }

                                    //单文件处理成功
                                    resultFlag = false;
                                }
                                else
                                {
                                    logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "上传文件:" + file.filePath + "| status:" + file.status + "失败:文件服务器返回信息:" + retMessage);
                                    //文件上传没有成功，记在报错
                                    file.msg = "失败:文件服务器返回信息:" + retMessage;
                                    // Server-reported failures share status "-10" with exceptions;
                                    // the msg text tells them apart.
                                    file.status = "-10";
                                    file.finishTime = DateTime.Now;
                                    form.MoveToErr(i);//移动到错误列表

                                    resultFlag = true;
                                }
                            }
                        }
                        else
                        {
                            logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "文件上传接口返回的Http码不是200!");
                            //文件上传没有成功，移到队尾重试
                            file.msg = "文件上传接口返回的Http码不是200,重试!";
                            file.finishTime = DateTime.Now;
                            file.status = "-10";
                            // Unlike the other failures, this one keeps the entry in the pending
                            // list by moving it to the end, so it is tried again later in the same
                            // loop.
                            form.MoveToEnd(i);
                        }

                    }
                    catch (Exception e)
                    {
                        // Any exception from hashing, the offset call, writing or reading the
                        // response sends the entry to the error list. The loop then continues with
                        // the next entry at the same index.
                        logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "上传文件:" + file.filePath + "| status:" + file.status + "异常:", e);
                        //文件上传没有成功，记在报错
                        file.status = "-10";
                        file.msg = "异常(Exception):" + e.Message;
                        file.finishTime = DateTime.Now;
                        form.MoveToErr(i);//移动到错误列表
                    }
                }


                // -1 when no upload succeeded or a server-reported failure came after the last
                // success; 0 when the last retcode-bearing reply was a success.
                return resultFlag ? -1 : 0;

            }
            finally
            {
                // Releasing the lock in finally means an exception such as a bad URI still lets a
                // later call start a new run.
                uploadLock = false;
            }
        }

        /// <summary>
        /// 调用服务获取偏移量,文件太小则直接返回0,请求失败返回0,被重定向返回-1
        /// </summary>
        /// <param name="cookieContainer"></param>
        /// <param name="fi"></param>
        /// <returns></returns>
        private int GetOffset(FileUploadEntity file, CookieContainer cookieContainer, FileInfo fi, String fileName, String hash)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "获取偏移量:" + file.filePath + "| 文件大小:" + fi.Length);
            // Files under 4194304 bytes (4 MiB) skip the query and are always sent from byte 0.
            if (fi.Length < 1024 * 1024 * 4)
            {
                logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "获取偏移量,文件太小,不使用断点续传,从头开始传输:" + file.filePath);
                return 0;
            }

            logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "获取偏移量,文件超出4M,试图获取偏移量:" + file.filePath);

            // The offset query goes to the upload URL and is distinguished from an upload by the
            // fn header value 1004.
            String url = file.uploadUrl;//请求同upload

            try
            {

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Method = "POST";
                httpWebRequest.CookieContainer = cookieContainer;

                //请求偏移量功能编码
                httpWebRequest.Headers.Add("fn", "1004");

                //服务器上的文件名
                httpWebRequest.Headers.Add("filename", fileName);

                //校验码
                httpWebRequest.Headers.Add("hash", hash);


                //获取响应结果(用完即关闭,释放连接)
                using HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse();
                // On a 200 reply the count header is taken as the number of bytes the server
                // already has for this file name and hash.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    //文件服务器返回标识
                    String retCode = response.Headers["retcode"];
                    //文件服务器返回信息
                    String retMessage = response.Headers["retmessage"];
                    String count = response.Headers["count"];
                    logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "获取偏移量,retcode=" + retCode + " ,retmessage=" + retMessage + " ,count=" + count);

                    // Missing retcode or retmessage is treated as a redirect; the body is read
                    // only to log it, and -1 tells startUpload to record a login failure.
                    if (retCode == null || retMessage == null)
                    {
                        using (MemoryStream mem = new MemoryStream())
                        {
                            byte[] buff = new byte[20480];
                            Stream fs = response.GetResponseStream();
                            int r = fs.Read(buff, 0, buff.Length);
                            while (r > 0)
                            {
                                mem.Write(buff, 0, r);
                                r = fs.Read(buff, 0, buff.Length);
                            }
                            mem.Flush();
                            byte[] returnBuff = mem.ToArray();
                            String redirectUrl = Encoding.UTF8.GetString(returnBuff);

                            logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "获取偏移量出错,页面被重定向." + Environment.NewLine + redirectUrl + Environment.NewLine, new Exception("页面被重定向!"));
                            return (-1);
                        }
                    }

                    // A missing count header converts to 0, so the whole file is sent. A
                    // non-numeric value throws and is caught below, also giving 0.
                    return System.Convert.ToInt32(count);
                }
                else
                {
                    // A non-200 status that comes back as a response object falls back to sending
                    // the whole file.
                    logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "获取偏移量出错,Http请求返回了非200编码:" + "StatusCode=" + response.StatusCode);
                    return 0;
                }
            }
            catch (Exception e)
            {
                // Network or parsing errors never stop the upload; they just restart the transfer
                // from byte 0.
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "获取偏移量出错,从头开始重新传输.", e);
                return 0;
            }
        }

    }
}
