/*
 * Takes a batch of local file descriptions, checks that each file exists and queues a
 * FileUploadEntity for it on one static uploader shared by every call. It then starts that
 * uploader on a background STA thread. With sync=Y it waits for the thread and matches each queued
 * entry against the uploader's newly finished or failed entities, using counters read before the
 * start to bound the search. Each input file gets one result dictionary with path, upload name,
 * size, status ("4" queued or uploaded, "-4" failed) and the upload message. The overall result
 * turns false as soon as any file is missing, rejected or failed.
 */
using System;
using System.Collections.Generic;
using System.Reflection; 
using TelraLia.Pub.Utils.attr;
using TelraLia.Pub.Utils.entity;
using TelraLia.Pub.Utils.helper;
using TelraLia.Plugin.FileUpload.form; 
using TelraLia.Pub.Utils.util;
using TelraLia.Plugin.Pub.Base.template;
using TelraLia.Plugin.FileUpload.entity;
using TelraLia.Plugin.FileUpload.fileupload; 
using System.Threading;
using TelraLia.Pub.BaseComponent.component;
using System.IO; 
namespace TelraLia.Plugin.FileUpload
{
    public class FileUploadPlugin
    {
        /// <summary>
        /// Static, so every call and the upload thread write to the same logger.
        /// </summary>
        private static LoggerHelper logger = new LoggerHelper("FileUploadPlugin");

        /// <summary>
        /// One uploader instance holds the queue for all calls, so its finished and error counters
        /// keep growing across calls; the method therefore works with the change in those counters,
        /// not their totals.
        /// </summary>
        private static TelraLia.Plugin.FileUpload.fileupload.FileUpload upload = new TelraLia.Plugin.FileUpload.fileupload.FileUpload();

        /// <summary>
        /// 文件发送
        /// </summary>
        /// <param name="args">输入参数,支持附带上传进度组件
        /// filesInfo object[]{Dictionary<string,object>[] filesInfo {filename,filepath,filetype,isSaveExp}} 【文件本地路径，上传文件名称，文件类型（可选）,是否需要保存到OS_DOC_OSS表 （可选）】
        /// Y中断N
        /// String cookies 【必传】 [{name:"...",value:"YOUR_TOKEN"}]
        /// String uploadurl 【必传】   上传地址
        /// String aassono【必传】   333
        /// String sysname【必传】   系统名
        /// String rootPath【非必传】   文件相对路径
        /// String replace【非必传】   替换已经存在的文件 Y：替换，N：不替换（命中就返回）
        /// String delLocalFile【非必传】   上传并成功后删除本地文件Y
        /// String sync【非必传】   异步处理 Y
        /// String isSaveExp【非必传】   在文件存储服务器（字段管理系统Discipline.web ）是否需要保存访问路径到OS_DOC_OSS表中
        /// 以Y为准,其他都为N;default=N
        /// </param>
        /// <returns>
        ///   <para>Dictionary<string,object> resultType</para>
        ///   resultType.result = true||false;
        ///   resultType.data = new Dictionary<string,object>();
        ///         data["assono"] = assono;
        ///         data["filesInfo"] = new ArrayList{ 
        ///                                           new Dictionary<string,string>{fileName,filePath,status,fileSize,uploadFileName} 
        ///                                         };
        ///         【文件本地路径，上传文件名称，状态，大小,提交到指定限制所生成的文件名】
        ///  例如输出输出：
        ///      {
        ///         "message": null,
        ///         "status": null,
        ///         "data":{
        ///             "assono":2312321,
        ///             "replace":Y,
        ///             "delLocalFile":N,
        ///             "sync":Y,
        ///             "filesInfo":[{
        ///                 "fileName":"1.pptx","filePath":"D:/1.ppsx","fileSize":334578,"status":"-4","uploadFileName":"12121.pptx","uploadFileInfo="{"retcode":0,"msg":"处理成功","attribute":"..."}"
        ///             },{
        ///                 "fileName":"2.jpg","filePath":"D:/2.jpg","fileSize":348904,"status":"4","uploadFileName":"2.jpg","uploadFileInfo="{"retcode":0,"msg":"处理成功","attribute":"..."}"
        ///             }
        ///         ]},
        ///         "errors":null
        ///     }
        /// </returns>
        [InitialFormAttr(typeof(FileUploadForm), AutoShowForm = true)]
        public static ResultType FileBatchUpload(Dictionary<string, object> args)
        {
            // The delegate fills the ResultType it receives by ref, and the key list at the end is
            // handed to the same helper together with it.
            return BaseTemplate.CheckArgsInvoike(logger, args,
                (ref ResultType resultType) =>
                {
                    Object[] filesInfo = (Object[])args["filesInfo"];
                    // An empty batch returns at once with Err50000; nothing is queued and no
                    // thread is started.
                    if (filesInfo == null || filesInfo.Length == 0)
                    {
                        resultType.Result = false;
                        resultType.addError("filesInfo不能为空!");
                        resultType.addError(BaseCompErrors.Err50000);
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:args=" + Newtonsoft.Json.JsonConvert.SerializeObject(resultType, Newtonsoft.Json.Formatting.Indented));
                        return resultType;
                    }
                    string assono = Convert.ToString(args["assono"]);
                    string uploadurl = Convert.ToString(args["uploadurl"]);
                    string sysName = Convert.ToString(args["sysname"]);
                    string cookies = Convert.ToString(args["cookies"]);

                    // rootPath defaults to empty and is combined with each file's filePath by
                    // FileUtils.FormatPath before the existence check.
                    string rootPath = args.ContainsKey("rootPath") ? Convert.ToString(args["rootPath"]).Trim() : string.Empty;
                    string replace = args.ContainsKey("replace") ? Convert.ToString(args["replace"]).Trim() : "Y"; //替换已经存在的文件 Y：替换，N：不替换（命中就返回）
                    string del = args.ContainsKey("delLocalFile") ? Convert.ToString(args["delLocalFile"]).Trim() : "Y";//是否删除本地文件
                    string sync = args.ContainsKey("sync") ? Convert.ToString(args["sync"]).Trim() : "N";//Y同步执行N
                    string isSaveExp = args.ContainsKey("isSaveExp") ? Convert.ToString(args["isSaveExp"]).Trim() : "N";//是否需要保存上传后的访问路径到OS_DOC_OSS表中
                    // The comparison is case-sensitive, so "y" or " Y" before trimming becomes "N"
                    // only if not exactly "Y" after Trim; "y" ends up as "N".
                    isSaveExp = isSaveExp.Equals("Y") ? "Y" : "N";//非Y都为N

                    Dictionary<string, object> returnData = new Dictionary<string, object>();
                    List<Dictionary<string, object>> fileInfoList = new List<Dictionary<string, object>>();
                    // Each result entry's queued file, so the results are matched to the very file
                    // that was queued and not by name.
                    Dictionary<Dictionary<string, object>, FileUploadEntity> queuedFiles = new Dictionary<Dictionary<string, object>, FileUploadEntity>();
                    // These values are copied into the result now, so a later change of sync
                    // inside the loop is not reflected in returnData["sync"].
                    returnData["assono"] = assono;
                    returnData["replace"] = replace;
                    returnData["delLocalFile"] = del;
                    returnData["sync"] = sync;
                    returnData["filesInfo"] = fileInfoList;
                    // Stays true only while every file exists, is accepted by addFileInfo and, in
                    // sync mode, is not found among the error entities.
                    bool result = true;
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "待处理的内容长度:filesInfo.Length" + filesInfo.Length);
                    for (int i = 0; i < filesInfo.Length; i++)
                    {
                        Dictionary<string, object> fileInfo = new Dictionary<string, object>(); //保存本次上传结果到结果集

                        // The entry is added before it is filled, so fileInfoList keeps the input
                        // order, missing files included.
                        fileInfoList.Add(fileInfo);
                        // Each element of filesInfo must be a Dictionary<string, object>; fileName
                        // is optional, filePath is read unconditionally.
                        Dictionary<string, object> file = (Dictionary<string, object>)filesInfo[i];
                        string fileName = file.ContainsKey("fileName") ? Convert.ToString(file["fileName"]) : string.Empty;//原来文件名
                        string filePath = Convert.ToString(file["filePath"]);//上传目标文件名,默认@现有文件名+输入文件名不同的时候为.inputfilename.现有文件名
                        filePath = FileUtils.FormatPath(rootPath, filePath);
                        // A missing file is not queued: it is reported with status "-4" and the batch goes on.
                        System.IO.FileInfo fileObj = new System.IO.FileInfo(filePath);
                        if (!fileObj.Exists)
                        {
                            fileInfo["filePath"] = filePath;
                            fileInfo["uploadFileName"] = fileName;
                            fileInfo["status"] = "-4";
                            fileInfo["uploadFileInfo"] = "文件不存在:" + filePath;
                            result = false;
                            continue;
                        }
                        // With no upload name, sync is forced to Y for this and every later file,
                        // because the final name is only filled in from fileId after a blocking
                        // upload.
                        sync = fileName.Equals(string.Empty) ? "Y" : sync;
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "准备上传第" + i + "个文件:filePath=" + filePath + ",file.Exists" + fileObj.Exists + ", 上传目标fileName=" + fileName + ", file.Length=" + fileObj.Length + ", uploadurl=" + uploadurl + ", isSaveExp=" + isSaveExp);

                        // The size is taken from FileInfo at this moment; the entity keeps it for
                        // progress and speed figures.
                        FileUploadEntity file0 = new FileUploadEntity(uploadurl, cookies, filePath, fileName, fileObj.Length, assono, sysName, del, isSaveExp);
                        file0.replace = replace;
                        fileInfo["filePath"] = filePath;
                        fileInfo["uploadFileName"] = fileName;// 上传后的文件名,最终下载使用该名字，且处理过可能出现特殊字符的问题
                        fileInfo["fileSize"] = fileObj.Length;
                        // addFileInfo reports whether the entity was accepted into the queue; a
                        // rejected entity gets status "-4" and is skipped in the sync pass.
                        bool r = upload.addFileInfo(file0);
                        queuedFiles[fileInfo] = file0;
                        fileInfo["status"] = r ? "4" : "-4";
                        // Once false, result stays false for the rest of the batch.
                        result = result ? r : result;
                    }
                    //参数设置完毕 开始执行
                    int errFileCountStart = upload.GetErrFileCount();
                    // Read before the thread starts, so the differences after Join give how many
                    // entries this run added to each list.
                    int finishFileCountStart = upload.GeFinishedFileCount();

                    // The thread only runs startUpload, which works through whatever the shared
                    // uploader has queued.
                    Thread uploadThread = new Thread(new ThreadStart(delegate
                    {
                        upload.startUpload();
                    }));
                    // As a background thread it does not keep the process alive after the
                    // foreground threads end.
                    uploadThread.IsBackground = true;//作为线程常驻
                    // The apartment state has to be set before Start; setting it afterwards
                    // throws.
                    uploadThread.SetApartmentState(ApartmentState.STA);

                    uploadThread.Start();
                    // Unlike isSaveExp, sync is compared ignoring case, so "y" also blocks;
                    // otherwise the method returns at once and status "4" only means queued.
                    if ("Y".Equals(sync, StringComparison.CurrentCultureIgnoreCase))
                    {
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "sync=Y,阻塞,等待上传完成...");
                        // Blocks the caller until startUpload returns.
                        uploadThread.Join();

                        int errFileCountEnd = upload.GetErrFileCount();
                        int finishFileCountEnd = upload.GeFinishedFileCount();
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "列表变化 finish=" + (finishFileCountEnd - finishFileCountStart) + ",Err=" + (errFileCountEnd - errFileCountStart) + "...");
                        for (int i = 0; i < fileInfoList.Count; i++)
                        {
                            Dictionary<string, object> fileInfo = fileInfoList[i]; //保存本次上传结果到结果集
                            // Entries with "-4" here were never queued, or were rejected by
                            // addFileInfo.
                            if ("-4".Equals(fileInfo["status"])) continue; //未加入上传列表
                            // Files are matched by the entity that was queued for them, within
                            // the newest N entries.
                            FileUploadEntity finishFile = upload.FindFinishedFileEntity(queuedFiles[fileInfo], finishFileCountEnd - finishFileCountStart);
                            if (finishFile == null)
                            {
                                // Searched only when the entity is not among the newest finished
                                // entries; the error search is bounded by this run's error count
                                // in the same way.
                                FileUploadEntity errFile = upload.FindErrFileEntity(queuedFiles[fileInfo], errFileCountEnd - errFileCountStart);
                                if (errFile != null)
                                {
                                    fileInfo["uploadFileInfo"] = errFile.msg;
                                    fileInfo["status"] = "-4";
                                    result = false;
                                }
                                else
                                {
                                    // Neither list holds the entity: the status stays "4" and
                                    // result is left unchanged.
                                    fileInfo["uploadFileInfo"] = "文件上传发生了未知的情况...";
                                }
                            }
                            else
                            {
                                fileInfo["uploadFileInfo"] = finishFile.msg;
                                // With no upload name given, the name becomes fileId plus the
                                // local extension, e.g. fileId "12121" and "D:/1.pptx" give
                                // "12121.pptx"; otherwise the entity's own fileName is used.
                                fileInfo["uploadFileName"] = fileInfo["uploadFileName"].Equals(string.Empty) ? finishFile.fileId + Path.GetExtension(finishFile.filePath) : finishFile.fileName;//设置回填
                            }


                        }

                    }

                    resultType.Result = result;
                    // On success the per-file data goes into data; on failure it is added as an
                    // error after the message and Err60002, so callers must read per-file details
                    // from errors.
                    if (resultType.Result)
                    {
                        resultType.addData(returnData);
                    }
                    else
                    {
                        resultType.addError("批量上传接口执行出错.");
                        resultType.addError(BaseCompErrors.Err60002);
                        resultType.addError(returnData);
                    }

                    return resultType;
                }
            , new string[] { "filesInfo", "$_cookies", "$_uploadurl", "$_assono", "$_sysname" });
        }

    }



}
