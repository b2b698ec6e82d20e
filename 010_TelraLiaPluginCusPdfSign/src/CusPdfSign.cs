/*
 * Exposes PDF preview, compliance checking, signature verification and signing as static entry
 * points. Each takes a string-keyed argument dictionary and returns a ResultType. Every entry runs
 * its body as a delegate inside a template: BaseTemplate.CheckArgsInvoike, or
 * CusSecurityTemplate.AutoVerifyPasswdInvoike for signing. Input is resolved by
 * GetFilePathOrContent into a local path, a downloaded http file or decoded Base64 bytes, and then
 * handed to SignPdfAPI. Signing first reads a card id and certificate through WSSPSecureAPI, with
 * the certificate hex cached per card in a shared static dictionary, and writes output into a
 * directory from GetPdfSignSaveDir. Batch and XML variants repeat these steps per file and collect
 * a status dictionary for each one.
 */
using System;
using System.Reflection;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;
using TelraLia.Pub.Utils;
using TelraLia.Pub.Utils.helper;
using TelraLia.Pub.Utils.util;
using TelraLia.Pub.Utils.entity;
using TelraLia.Pub.BaseComponent.component;
using TelraLia.Plugin.Pub.Base.template;
using TelraLia.Plugin.Cus.Security;
using TelraLia.Plugin.Cus.Security.template;

namespace TelraLia.Plugin.Cus.PdfSign
{
    /// <summary>
    /// Holds only static members, and its one piece of mutable shared state is the certificate
    /// cache, which is touched only inside GetCertHEX's lock. Failures are reported through
    /// ResultType.Result plus an ordered Error list, usually a message followed by an error code
    /// and sometimes the SignPdfAPI table. The batch methods read those Error and Data entries by
    /// position, so the order in which addError and addData are called is part of the contract
    /// between methods.
    /// </summary>
    public class CusPdfSign
    {
        /// <summary>
        /// One logger shared by every method. Most exit paths serialize the whole ResultType as
        /// indented JSON into it, so whatever Data or Error holds at that moment, including
        /// SignPdfAPI tables, is written to the log.
        /// </summary>
        private static LoggerHelper logger = new LoggerHelper("CusPdfSignPlugin");
        /// <summary>
        /// Maps a card id to the uppercase hex of the signing certificate for the life of the
        /// process. It is read and filled only in GetCertHEX under a lock on this same dictionary
        /// and is never cleared, so a changed certificate for the same card id is not picked up
        /// until the process restarts.
        /// </summary>
        private static Dictionary<string, string> CertDic = new Dictionary<string, string>();

        public static ResultType PdfView(Dictionary<string, object> args)
        {
            // The delegate fills the ResultType it receives by ref and returns it, and PdfView
            // returns whatever the template returns. Validation and logging around the delegate
            // belong to the template.
            return BaseTemplate.CheckArgsInvoike(logger ,args, delegate(ref ResultType resultType)
            {
                // byPath is true only when filePath is present and non-empty, so filePath takes
                // precedence when both inputs are given. GetFilePathOrContent may later set it to
                // false if the path is an http URL whose file it downloads.
                bool byPath = args.ContainsKey("filePath") && (!string.IsNullOrEmpty((string)args["filePath"]));
                if (byPath
                    || (args.ContainsKey("fileContent") && (!string.IsNullOrEmpty((string)args["fileContent"]))))
                {
                    string errMsg = string.Empty ;
                    bool bDelTempFile = true;
                    // Returns null after it has already put the reason into resultType, so the
                    // early return below passes that error through unchanged.
                    FilePathOrContent filePath = GetFilePathOrContent(ref resultType, ref errMsg, ref byPath, ref bDelTempFile, args);
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "获取文件内容执行完成.");
                    if (filePath == null)
                    {
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }

                    // The title is optional and defaults to an empty string before being passed to
                    // the preview call.
                    string title = args.ContainsKey("title") ? (string)args["title"] : "";

                    // GetFilePathOrContent guarantees exactly one of FileFullPath and FileContent
                    // is non-null, so SignPdfAPI receives either a path or the bytes, never both.
                    Hashtable htp = SignPdfAPI.PdfView(filePath.FileFullPath, filePath.FileContent, title, ref errMsg);
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "调用预览组件完成.");
                    if (htp == null || htp.Count == 0)
                    {
                        resultType.Result = false;
                        // An empty table with no errMsg is attributed to reading the file and gets
                        // Err60001. When SignPdfAPI left a message, that message is passed on with
                        // Err30200 instead.
                        if (string.IsNullOrEmpty(errMsg))
                        {
                            resultType.addError("Pdf预览错误,件读取出错!");
                            resultType.addError(BaseCompErrors.Err60001);
                        }
                        else
                        {
                            resultType.addError(errMsg);
                            resultType.addError(BaseCompErrors.Err30200);
                        }
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }

                    // retcode is read from the table by key; it is compared only after the
                    // empty-table case has returned, so the table is known to have entries here.
                    string retcode = (string)htp["retcode"];
                    // Success needs both the exact code "000" and an empty errMsg. A "000" with a
                    // message still falls through to the failure branch below.
                    if (("000".Equals(retcode)) && (string.IsNullOrEmpty(errMsg)))
                    {
                        resultType.Result = true;
                        resultType.addData(htp);
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    resultType.Result = false;
                    // The message joins retcode with retmessage when the table has it, or a fixed
                    // fallback text. errMsg is added after the error code, so message and code
                    // stay at Error positions 0 and 1.
                    resultType.addError("方正预览组件返回错误信息:" + retcode + " " + (htp.ContainsKey("retmessage") ? (string)htp["retmessage"] : "预览失败!"));
                    resultType.addError(CustomErrors.Err60010);
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        resultType.addError(errMsg);
                    }
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                // Reached only when filePath and fileContent are both missing or empty.
                resultType.Result = false;
                resultType.addError("args中fileContent和filePath参数不能同时为空值!");
                resultType.addError(BaseCompErrors.Err50000);
                logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return resultType;
            }
            );
        }

        /// <summary>
        /// Runs the compliance check of CheckPdfCore on one PDF taken from filePath or fileContent.
        /// blankBookAuthorityCheck is read with Convert.ToBoolean, so a bool or a "true"/"false"
        /// string both work, and it defaults to false. It decides whether blank pages or pages with
        /// unrecognised resolution fail the check, or are only described in pdfCheckExpInfo while
        /// the check still passes.
        /// </summary>
        public static ResultType PdfCheck(Dictionary<string, object> args)
        {
            return BaseTemplate.CheckArgsInvoike(logger, args, delegate(ref ResultType resultType)
            {
                bool byPath = args.ContainsKey("filePath") && (!string.IsNullOrEmpty((string)args["filePath"]));
                if (byPath
                    || (args.ContainsKey("fileContent") && (!string.IsNullOrEmpty((string)args["fileContent"]))))
                {
                    string errMsg = string.Empty;
                    bool bDelTempFile = true;
                    FilePathOrContent filePath = GetFilePathOrContent(ref resultType, ref errMsg, ref byPath, ref bDelTempFile, args);
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "获取文件内容执行完成.");
                    if (filePath == null)
                    {
                        // The error is already in resultType from GetFilePathOrContent, which also
                        // logged it, so this path returns without logging again.
                        return resultType;
                    }

                    bool blankBookAuthorityCheck = args.ContainsKey("blankBookAuthorityCheck") ? Convert.ToBoolean(args["blankBookAuthorityCheck"]) : false;

                    // CheckPdfCore fills the same ResultType and also returns it. Assigning the
                    // return keeps the delegate's ref variable pointing at that object.
                    resultType = CheckPdfCore(ref resultType, ref errMsg, filePath.FileFullPath, filePath.FileContent, blankBookAuthorityCheck);
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "检查执行完成.");
                    return resultType;
                }
                resultType.Result = false;
                resultType.addError("args中fileContent和filePath参数不能同时为空值!");
                resultType.addError(BaseCompErrors.Err50000);
                logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return resultType;
            }
            );
        }

        /// <summary>
        /// Verifies a PDF's signature on top of the compliance checks. It calls PdfFileCheck with
        /// true where CheckPdfCore passes false, and after the valid-status test it also requires
        /// signStatus "1". The font and blank-page part repeats CheckPdfCore inline with the same
        /// layout: on success Data holds the SignPdfAPI table and then the text table, and on a
        /// blank-page failure Error holds message, code, table and text table.
        /// </summary>
        public static ResultType PdfCheckSign(Dictionary<string, object> args)
        {
            return BaseTemplate.CheckArgsInvoike(logger, args, delegate(ref ResultType resultType)
            {
                bool byPath = args.ContainsKey("filePath") && (!string.IsNullOrEmpty((string)args["filePath"]));
                if (byPath
                    || (args.ContainsKey("fileContent") && (!string.IsNullOrEmpty((string)args["fileContent"]))))
                {
                    string errMsg = string.Empty;
                    bool bDelTempFile = true;
                    FilePathOrContent filePath = GetFilePathOrContent(ref resultType, ref errMsg, ref byPath, ref bDelTempFile, args);
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(),"获取文件内容执行完成.");
                    if (filePath == null)
                    {
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    // The third argument true is what distinguishes this call from the one in
                    // CheckPdfCore; the returned table is read for retcode, validStatus,
                    // signStatus, fontsinfo, blankpage and resolution.
                    Hashtable htp = SignPdfAPI.PdfFileCheck(filePath.FileFullPath, filePath.FileContent, true, ref errMsg);
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "验证签名执行完成.");
                    if (htp == null || htp.Count == 0)
                    {
                        resultType.Result = false;
                        if (string.IsNullOrEmpty(errMsg))
                        {
                            resultType.addError("Pdf验签错误,件读取出错!");
                            resultType.addError(BaseCompErrors.Err60001);
                        }
                        else
                        {
                            resultType.addError(errMsg);
                            resultType.addError(BaseCompErrors.Err30200);
                        }
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }

                    string retcode = (string)htp["retcode"];
                    // A retcode counts as success when it is exactly three characters long and
                    // starts with "0". For example "000" and "012" pass, while "100" and "0000" do
                    // not. errMsg must also be empty.
                    if (retcode.StartsWith("0") && retcode.Length == 3 && string.IsNullOrEmpty(errMsg))
                    {
                        // A validStatus other than "1", including a missing key, which the
                        // Hashtable returns as null, fails the compliance part before the
                        // signature is examined.
                        string validStatus = (string)htp["validStatus"];

                        if (!"1".Equals(validStatus))
                        {
                            string validMsg = retcode + " " + (htp.ContainsKey("validMsg") ? (string)htp["validMsg"] : "合规检查未通过!");
                            resultType.Result = false;
                            resultType.addError(validMsg);
                            resultType.addError(CustomErrors.Err40000);
                            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                            return resultType;
                        }
                        // signStatus is checked only after validStatus passed, so a file that
                        // fails both reports only the compliance failure.
                        string signStatus = (string)htp["signStatus"];

                        // A failed signature puts the message and Err40101 first and then the
                        // whole SignPdfAPI table, so callers can see every value SignPdfAPI
                        // reported.
                        if (!"1".Equals(signStatus))
                        {
                            resultType.Result = false;
                            resultType.addError("PDF验签失败!");
                            resultType.addError(CustomErrors.Err40101);
                            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                            resultType.addError(htp);
                            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                            return resultType;
                        }
                        resultType.Result = true;

                        // This flag only changes the blank-page outcome below. The font text is
                        // collected but never changes Result.
                        bool blankBookAuthorityCheck = args.ContainsKey("blankBookAuthorityCheck") ? Convert.ToBoolean(args["blankBookAuthorityCheck"]) : false;

                        IDictionary<string, object> hpt1 = new Dictionary<string, object>();
                        StringBuilder sb1 = new StringBuilder();
                        // fontsinfo is cast to an array of Hashtables; GetFontsInfo accepts a null
                        // array and skips null entries.
                        Hashtable[] htpf = (Hashtable[])htp["fontsinfo"];
                        GetFontsInfo(FileUtils.GetFileName(filePath.FileFullPath), htpf, ref sb1);
                        hpt1["pdfFontsInfo"] = sb1.ToString();

                        // blankpage and resolution are comma-separated per-page flag strings that
                        // CheckBlankBook parses; either one being null makes the check fail.
                        string strblankpage = (string)htp["blankpage"];
                        string resoLuTion = (string)htp["resolution"];
                         StringBuilder sb2 = new StringBuilder();
                        // Result is replaced by CheckBlankBook's answer. That answer is false only
                        // in strict mode when pages are flagged, or when either flag string is
                        // null.
                        resultType.Result = CheckBlankBook(blankBookAuthorityCheck, FileUtils.GetFileName(filePath.FileFullPath), strblankpage, resoLuTion, out sb2);
                        hpt1["pdfCheckExpInfo"] = sb2.ToString();
                        if (resultType.Result)
                        {
                            resultType.addData(htp);
                            resultType.addData(hpt1);
                            logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                            return resultType;
                        }
                        
                        // On failure the Error list becomes message, code, SignPdfAPI table and
                        // text table, the same four-slot order CheckPdfCore produces.
                        resultType.addError("字体或空白页检查未通过!");
                        resultType.addError(CustomErrors.Err40000);
                        resultType.addError(htp);
                        resultType.addError(hpt1);
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    // Covers any retcode outside the accepted pattern, or a non-empty errMsg. The
                    // message is built from retcode and retmessage or a fallback, and errMsg is
                    // added last when present.
                    resultType.Result = false;
                    resultType.addError(retcode + " " + (htp.ContainsKey("retmessage") ? (string)htp["retmessage"] : "验签失败!"));
                    resultType.addError(CustomErrors.Err40101);
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        resultType.addError(errMsg);
                    }
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                resultType.Result = false;
                resultType.addError("args中fileContent和filePath参数不能同时为空值!");
                resultType.addError(BaseCompErrors.Err50000);
                logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return resultType;
            }
            );
        }

        /// <summary>
        /// Signs one PDF with the card's certificate. The output name is the fileName argument,
        /// else the source file's name, else the SHA-1 hex of the content plus ".pdf".
        /// SignPdfAPI.AddSign writes the signed file into the directory chosen by
        /// GetPdfSignSaveDir. The method returns the Hash from AddSign together with either the
        /// output Path and a timestamp, or the signed bytes as Base64.
        /// </summary>
        public static ResultType PdfAddSign(Dictionary<string, object> args)
        {
            // Signing runs under CusSecurityTemplate.AutoVerifyPasswdInvoike rather than
            // BaseTemplate; the trailing "$_Edoc_code" string is passed to that template along
            // with the delegate.
            return CusSecurityTemplate.AutoVerifyPasswdInvoike(logger, args, delegate(ref ResultType resultType)
            {
                bool byPath = args.ContainsKey("filePath") && (!string.IsNullOrEmpty((string)args["filePath"]));
                if (byPath
                    || (args.ContainsKey("fileContent") && (!string.IsNullOrEmpty((string)args["fileContent"]))))
                {
                    bool bDelTempFile = true;
                    string errMsg = string.Empty;
                    FilePathOrContent filePath = GetFilePathOrContent(ref resultType, ref errMsg, ref byPath, ref bDelTempFile, args);
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "获取文件内容执行完成.");

                    if (filePath == null)
                    {
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }

                    // An explicit fileName wins, so the caller controls the output name regardless
                    // of input kind.
                    string fileName = string.Empty;
                    if (args.ContainsKey("fileName") && (!string.IsNullOrEmpty((string)args["fileName"])))
                    {
                        fileName = (string)args["fileName"];
                    }
                    else
                    {
                        // byPath reflects GetFilePathOrContent's update: a downloaded URL has
                        // byPath set to false and so falls through to the hash-based name.
                        if (byPath)
                        {
                            fileName = Path.GetFileName(filePath.FileFullPath);
                        }
                        else
                        {
                            // Each of the 20 SHA-1 bytes becomes two uppercase hex digits.
                            // BitConverter separates them with dashes, which Replace removes:
                            // bytes 0x0A, 0xFF give "0A-FF" and then "0AFF". The name is therefore
                            // 40 hex digits plus ".pdf", and identical content always maps to the
                            // same name.
                            byte[] sha1Byte = SHA1.Create().ComputeHash(filePath.FileContent);
                            fileName = BitConverter.ToString(sha1Byte).Replace("-", "") + ".pdf";
                        }
                    }
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件名计算完成.fileName=" + fileName);

                    string cardId;
                    // The card id keys both the certificate cache and the default output
                    // directory. A non-zero code is turned into a new result by
                    // CusSecurity.createErrResultType, which replaces the delegate's resultType.
                    uint errCode = WSSPSecureAPI.SpcGetCardID(out cardId);
                    if (errCode != 0)
                    {
                        return CusSecurity.createErrResultType(errCode);
                    }
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "卡号获取完成:cardId=" + cardId);
                    // Served from CertDic after the first success for this card id. errCode is set
                    // on both the cached and the fresh path, so the check below is always
                    // meaningful.
                    string certHEX = GetCertHEX(cardId, ref errCode);
                    if (errCode != 0)
                    {
                        return CusSecurity.createErrResultType(errCode);
                    }
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "证书获取完成.");
                    // The key datetiem, when present, supplies the signing time exactly as given.
                    // Otherwise the local clock is formatted as yyyyMMddHHmmss, fourteen digits.
                    string signTime = (args.ContainsKey("datetiem") ? Convert.ToString(args["datetiem"]) : string.Format("{0:yyyyMMddHHmmss}", DateTime.Now));

                    // Edoc_code is read with a plain cast, so the key must be present. Edoc_Name
                    // is optional and stays empty when missing or empty.
                    string edoc_code_ID = (string)args["Edoc_code"];
                    string strEdoc_Name = string.Empty;
                    if (args.ContainsKey("Edoc_Name") && (!string.IsNullOrEmpty((string)args["Edoc_Name"])))
                    {
                        strEdoc_Name = (string)args["Edoc_Name"];
                    }

                    string hash = string.Empty;
                    // destDir may contain ${CardID} and ${Date} placeholders. A missing or blank
                    // value makes GetPdfSignSaveDir fall back to the per-card Data folder.
                    string destDir = (args.ContainsKey("destDir") ? Convert.ToString(args["destDir"]) : string.Empty);
                    destDir = GetPdfSignSaveDir(destDir, cardId);

                    // destDir is passed by ref, so whatever directory AddSign leaves in it is the
                    // one checked and read below. Success needs both a true return and an empty
                    // errMsg.
                    bool ret = SignPdfAPI.AddSign(fileName, filePath.FileFullPath, filePath.FileContent, certHEX, signTime, edoc_code_ID, strEdoc_Name, ref hash, ref errMsg, ref destDir);
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "加签执行完成.");
                    // A null errMsg counts as empty here; any text, even with a true return, is
                    // treated as failure and reported with Err60010.
                    if (!ret || (errMsg != null && errMsg.Length > 0))
                    {
                        resultType.Result = false;
                        resultType.addError(errMsg);
                        resultType.addError(CustomErrors.Err60010);
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }

                    // The output is expected at destDir plus fileName. Its absence is a failure
                    // even when AddSign reported success.
                    if (!File.Exists(FileUtils.FormatPath(destDir, fileName)))
                    {
                        resultType.Result = false;
                        resultType.addError("文件" + FileUtils.FormatPath(destDir, fileName) + "不存在!");
                        resultType.addError(BaseCompErrors.Err60001);
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    
                    // This is the elapsed time since the Unix epoch in UTC. It is later converted
                    // with Convert.ToInt64 of TotalMilliseconds, so 1.5 seconds after the epoch
                    // would give "1500".
                    TimeSpan utcTime = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);


                    resultType.Result = true;
                    Dictionary<string, string> hpt = new Dictionary<string, string>();
                    resultType.addData(hpt);
                    hpt["Hash"] = hash;
                    // A local source keeps the signed file on disk and returns its Path and a
                    // millisecond TimeStamp. Content input returns the file as Base64 or, after a
                    // download, as a kept file.
                    if (byPath)
                    {
                        hpt["Path"] = FileUtils.FormatPath(destDir, fileName);
                        hpt["TimeStamp"] ="" + Convert.ToInt64(utcTime.TotalMilliseconds);
                    }
                    else
                    {
                        // The signed file is read back in full and converted to one Base64 string,
                        // so memory use is about twice the file size plus the string.
                        byte[] pdfContent = File.ReadAllBytes(FileUtils.FormatPath(destDir, fileName));

                        string pdfContentBase64 = Convert.ToBase64String(pdfContent);
                        pdfContent = null;
                        // bDelTempFile stays true for Base64 fileContent input and is set false by
                        // GetFilePathOrContent after an http download. Base64 input gets the
                        // signed bytes back and the file is deleted. Downloaded input keeps the
                        // file, returns its Path and leaves PdfFileBase64 empty.
                        if (bDelTempFile)
                        {
                            hpt["PdfFileBase64"] = pdfContentBase64;
                            File.Delete(FileUtils.FormatPath(destDir, fileName));
                        }
                        else
                        {
                            hpt["PdfFileBase64"] = "";
                            hpt["Path"] = FileUtils.FormatPath(destDir, fileName);
                        }
                    }
                    return resultType;
                }
                // Reached only when neither filePath nor fileContent carries a value.
                resultType.Result = false;
                resultType.addError("args中fileContent和filePath参数不能同时为空值!");
                resultType.addError(BaseCompErrors.Err50000);
                return resultType;
            }
            , "$_Edoc_code");
        }


        /// <summary>
        /// Signs a local PDF in place. The original is renamed to unsigned_&lt;name&gt; in its
        /// folder, and AddSign reads that copy and writes the signed file under the original name
        /// into the same folder. On success the copy is deleted. Each failure after the rename
        /// moves the copy back, so the original path again holds the unsigned file.
        /// </summary>
        public static ResultType FilePdfAddSign(Dictionary<string, object> args)
        {
            return CusSecurityTemplate.AutoVerifyPasswdInvoike(logger, args, delegate(ref ResultType resultType)
            {
                string errMsg = string.Empty;
                // filePath must be a local path. It does not go through GetFilePathOrContent, so
                // URLs and Base64 content are not handled here.
                string filePath = Convert.ToString(args["filePath"]);
                // The signing time, Edoc_code and optional Edoc_Name are read the same way as in
                // PdfAddSign.
                string signTime = (args.ContainsKey("datetiem") ? Convert.ToString(args["datetiem"]) : string.Format("{0:yyyyMMddHHmmss}", DateTime.Now));

                string edoc_code_ID = Convert.ToString(args["Edoc_code"]);
                string strEdoc_Name = string.Empty;
                if (args.ContainsKey("Edoc_Name") && (!string.IsNullOrEmpty((string)args["Edoc_Name"])))
                {
                    strEdoc_Name = Convert.ToString(args["Edoc_Name"]);
                }

                string fileName = Path.GetFileName(filePath);

                string unsignedFileName = "unsigned_" + fileName;
                // path serves both as the folder for the unsigned copy and as AddSign's output
                // directory, which is what puts the signed file back at the original location.
                string path = Path.GetDirectoryName(Path.GetFullPath(filePath));
                try
                {
                    // File.Move throws if the target name already exists or the file is locked.
                    // Either case ends here with the original untouched and Err60001 reported.
                    File.Move(filePath, Path.Combine(path, unsignedFileName));
                }
                catch (Exception ex)
                {
                    resultType.Result = false;
                    resultType.addError("文件[" + filePath + "]可能被占用,无法覆盖!");
                    resultType.addError(BaseCompErrors.Err60001);
                    logger.WriteErrLog(MethodBase.GetCurrentMethod(), "文件[" + filePath + "]可能被占用,无法移动或覆盖!", ex);
                    return resultType;
                }

                string cardId;
                uint errCode = WSSPSecureAPI.SpcGetCardID(out cardId);
                if (errCode != 0)
                {
                    // Restores the original name before returning the card error, so nothing on
                    // disk has changed.
                    File.Move(Path.Combine(path, unsignedFileName), filePath);
                    return CusSecurity.createErrResultType(errCode);
                }
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "卡号获取完成:cardId=" + cardId);
                string certHEX = GetCertHEX(cardId, ref errCode);
                if (errCode != 0)
                {
                    File.Move(Path.Combine(path, unsignedFileName), filePath);
                    return CusSecurity.createErrResultType(errCode);
                }
                string hash = string.Empty;
                // Content is null, so AddSign signs the renamed copy by path. path is passed by
                // ref as the output directory, and the signed file is expected to appear at the
                // original filePath.
                bool ret = SignPdfAPI.AddSign(fileName, Path.Combine(path, unsignedFileName), null, certHEX, signTime, edoc_code_ID, strEdoc_Name, ref hash, ref errMsg, ref path);
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "加签执行完成.");
                // Same success rule as PdfAddSign: a true return and an empty errMsg. On failure
                // the copy is moved back after logging.
                if (!ret || (errMsg != null && errMsg.Length > 0))
                {
                    resultType.Result = false;
                    resultType.addError(errMsg);
                    resultType.addError(CustomErrors.Err60010);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    File.Move(Path.Combine(path, unsignedFileName), filePath);
                    return resultType;
                }

                // Checks that the signed output now exists at the original path. The FileInfo is
                // kept so its Length can go into FileSize.
                FileInfo fileInfo = new FileInfo(filePath);
                if (fileInfo == null || !fileInfo.Exists)
                {
                    resultType.Result = false;
                    resultType.addError("文件" + FileUtils.FormatPath(filePath) + "不存在!");
                    resultType.addError(BaseCompErrors.Err60001);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    File.Move(Path.Combine(path, unsignedFileName), filePath);
                    return resultType;
                }
                TimeSpan utcTime = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);

                resultType.Result = true;
                Dictionary<string, object> hpt = new Dictionary<string, object>();
                resultType.addData(hpt);
                hpt["Hash"] = hash;
                
                // TimeStamp is milliseconds since the Unix epoch, computed as in PdfAddSign.
                hpt["TimeStamp"] = ("" + Convert.ToInt64(utcTime.TotalMilliseconds));
                hpt["Path"] = FileUtils.FormatPath(filePath);

                // FileSize is the signed file's length in bytes, read from the FileInfo created
                // after signing.
                hpt["FileSize"] = fileInfo.Length;

                // The unsigned copy is removed only on this success path; every failure path moved
                // it back instead.
                File.Delete(Path.Combine(path, unsignedFileName));
                return resultType;
            }
            , "$_passwd", "$_filePath", "$_Edoc_code"
            );
        }


        /// <summary>
        /// Runs CheckPdfCore over every entry of filesInfo, each a dictionary whose filePath is
        /// joined with the optional rootPath. Each file gets its own ResultType and a result entry
        /// with status "1" for pass or "-1" for any failure. A failing file never stops the loop
        /// but makes the overall Result false. The summary dictionary holding assono and the
        /// per-file list goes to Data on full success, or to Error after a message and code.
        /// </summary>
        public static ResultType PdfFileBatchCheck(Dictionary<string, object> args)
        {
            return BaseTemplate.CheckArgsInvoike(logger, args, delegate(ref ResultType resultType)
            {
                // filesInfo must be an object array whose elements are string-keyed dictionaries;
                // each element is cast below.
                object[] filesInfo = (object[])args["filesInfo"];
                string assono = Convert.ToString(args["assono"]);
                bool blankBookAuthorityCheck = args.ContainsKey("blankBookAuthorityCheck") ? Convert.ToBoolean(args["blankBookAuthorityCheck"]) : false;

                // fileSize is passed as a string to FileUtils.CompareFileSize. An empty or missing
                // value skips the size check for every file.
                string fileSize = args.ContainsKey("fileSize") ? Convert.ToString(args["fileSize"]).Trim() : string.Empty;
                string rootPath = args.ContainsKey("rootPath") ? Convert.ToString(args["rootPath"]).Trim() : string.Empty;
                string cookies = args.ContainsKey("cookies") ? Convert.ToString(args["cookies"]).Trim() : string.Empty;

                Dictionary<string, object> ret = new Dictionary<string, object>();
                // assono is echoed into the summary so the caller can match the response to its
                // request.
                ret.Add("assono", Convert.ToString(args["assono"]));
                List<Dictionary<string, object>> retFileList = new List<Dictionary<string, object>>();
                ret.Add("filesInfo", retFileList);
                // Starts true and is only ever set to false inside the loop, so one failing file
                // makes the whole call fail.
                bool globalResult = true;
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "待处理的内容长度:filesInfo.Length" + filesInfo.Length);
                for (int i = 0; i < filesInfo.Length; i++)
                {
                    ResultType tmpResultType = new ResultType();
                    Dictionary<string, object> retFileInfo1 = new Dictionary<string, object>();
                    // The entry is added to the list before it is filled, so a file that fails
                    // early still keeps its slot and the output order matches filesInfo.
                    retFileList.Add(retFileInfo1);

                    Dictionary<string, object> fileInfo1 = (Dictionary<string, object>)filesInfo[i];
                    string filePath = Convert.ToString(fileInfo1["filePath"]);
                    // rootPath is joined in front of each filePath, and the joined path is what
                    // the entry reports back.
                    filePath = FileUtils.FormatPath(rootPath, filePath);
                    retFileInfo1["filePath"]=filePath;
                    // cookies goes into the per-file entry because GetFilePathOrContent reads that
                    // entry, not args, for http downloads. As a side effect the cookies appear in
                    // the returned result.
                    if (cookies != null && (!string.IsNullOrEmpty(cookies))) {
                        retFileInfo1["cookies"] = cookies;
                    }

                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "准备检查第" + i + "个文件:filePath=" + filePath);
                    string errMsg = string.Empty;
                    // byPath is forced to true because the entry only holds filePath.
                    // GetFilePathOrContent switches to content only when the path is an http URL.
                    bool byPath = true;
                    bool bDelTempFile = true;
                                        
                    // The result entry doubles as the argument dictionary here; its filePath
                    // already includes rootPath.
                    FilePathOrContent filePath1 = GetFilePathOrContent(ref tmpResultType, ref errMsg, ref byPath, ref bDelTempFile, retFileInfo1);
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "获取文件" + i + "执行完成.");
                    if (filePath1 == null)
                    {
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件" + i + "为空.");
                        globalResult = false;
                        retFileInfo1["status"] = "-1";
                        retFileInfo1["fileSizeCheckFlag"] = "-1";
                        retFileInfo1["pdfCheckInfo"] =new Dictionary<string, object>();
                        retFileInfo1["pdfFontsInfo"]="";
                        // Error[0] is the message GetFilePathOrContent added, which it always adds
                        // first before returning null.
                        retFileInfo1["pdfCheckExpInfo"] =((IList<object>)tmpResultType.Error)[0];
                        continue;
                    }
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件" + i + "不为空.");
                    // Set to "1" before the optional size check, so entries that skip it still
                    // report a passed size.
                    retFileInfo1["fileSizeCheckFlag"] = "1";
                    if (fileSize != null && (!string.IsNullOrEmpty(fileSize)))
                    {
                       // Compares the file at filePath with the fileSize argument using
                       // FileUtils.CompareFileSize's own rule. A mismatch fills the entry with
                       // empty check fields and a fixed message.
                       bool chkSizeResult= FileUtils.CompareFileSize(filePath, fileSize);
                       if (!chkSizeResult)
                       {
                           logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件" + i + "大小检查不通过.");
                           globalResult = false;
                           retFileInfo1["status"] = "-1";
                           retFileInfo1["fileSizeCheckFlag"] = "-1";
                           retFileInfo1["pdfCheckInfo"] = new Dictionary<string, object>();
                           retFileInfo1["pdfFontsInfo"] = "";
                           retFileInfo1["pdfCheckExpInfo"] = "文件大小不符合要求.";
                           continue;
                       }
                    }

                    // A fresh ResultType per file keeps one file's Data and Error from mixing into
                    // another's.
                    tmpResultType = CheckPdfCore(ref tmpResultType, ref errMsg, filePath1.FileFullPath, filePath1.FileContent, blankBookAuthorityCheck);
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件" + i + "执行调用检查完成.");
                    if (tmpResultType.Result)
                    {
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件" + i + "检查通过.");
                        retFileInfo1["status"] = "1";
                        // On success CheckPdfCore puts the SignPdfAPI table at Data[0] and the
                        // font and blank-page text table at Data[1]. Each is copied into the entry
                        // when present.
                        if (((IList<object>)tmpResultType.Data).Count > 0)
                        {
                            Hashtable retData1 = (Hashtable)((IList<object>)tmpResultType.Data)[0];
                            retFileInfo1["pdfCheckInfo"] = retData1;
                        }
                        if (((IList<object>)tmpResultType.Data).Count > 1)
                        {
                            IDictionary<string, object> retData2 = (Dictionary<string, object>)((IList<object>)tmpResultType.Data)[1];
                            retFileInfo1["pdfFontsInfo"] = retData2.ContainsKey("pdfFontsInfo") ? retData2["pdfFontsInfo"] : "";
                            retFileInfo1["pdfCheckExpInfo"] = retData2.ContainsKey("pdfCheckExpInfo") ? retData2["pdfCheckExpInfo"] : "";
                        }
                    }
                    else
                    {
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件" + i + "检查不通过.");
                        globalResult = false;
                        retFileInfo1["status"] = "-1";
                        // Error slots 2 and 3 exist only for some failures. A blank-page failure
                        // fills both. A bad retcode fills only slot 2, with the table. A failed
                        // valid status or an empty table fills neither, so pdfCheckInfo and the
                        // text fields are then left unset.
                        if (((IList<object>)tmpResultType.Error).Count>2)
                        {
                            Hashtable retData1 = (Hashtable)((IList<object>)tmpResultType.Error)[2];
                            retFileInfo1["pdfCheckInfo"] = retData1;
                        }
                        if (((IList<object>)tmpResultType.Error).Count>3)
                        {
                            IDictionary<string, object> retData2 = (Dictionary<string, object>)((IList<object>)tmpResultType.Error)[3];
                            retFileInfo1["pdfFontsInfo"] = retData2.ContainsKey("pdfFontsInfo") ? retData2["pdfFontsInfo"] : "";
                            retFileInfo1["pdfCheckExpInfo"] = retData2.ContainsKey("pdfCheckExpInfo") ? retData2["pdfCheckExpInfo"] : "";
                        }
                    }
                }
                // The summary carries every file's entry either way, so callers find per-file
                // status in Data on success or at Error[2] on failure.
                resultType.Result = globalResult;
                if (globalResult)
                {
                    ((IList<object>)resultType.Data).Add(ret);
                }
                else
                {
                    ((IList<object>)resultType.Error).Add("PDF批量检查失败.");
                    ((IList<object>)resultType.Error).Add(CustomErrors.Err40000);
                    ((IList<object>)resultType.Error).Add(ret);
                }

                return resultType;
            }
            , "filesInfo", "$_assono" //内容或内容路径均可
            );
        }


        /// <summary>
        /// Signs each file in filesInfo without any compliance check, using one card id and
        /// certificate fetched before the loop. Outputs go into one shared directory from
        /// GetPdfSignSaveDir. When replace is "Y" or "y", each signed file is moved over its
        /// source. Per-file status is "2" when signed, "-1" when the file could not be obtained,
        /// and "-2" when signing, locating the output or replacing fails.
        /// </summary>
        public static ResultType PdfFileBatchAddSign(Dictionary<string, object> args)
        {
            return CusSecurityTemplate.AutoVerifyPasswdInvoike(logger, args, delegate(ref ResultType resultType)
            {
                object[] filesInfo = (object[])args["filesInfo"];
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "待处理的内容长度:filesInfo.Length" + filesInfo.Length);
                string cardId;
                // A card or certificate error returns before any file is processed, replacing the
                // whole result with CusSecurity.createErrResultType.
                uint errCode = WSSPSecureAPI.SpcGetCardID(out cardId);
                if (errCode != 0)
                {
                    return CusSecurity.createErrResultType(errCode);
                }
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "卡号获取完成:cardId=" + cardId);
                string certHEX = GetCertHEX(cardId, ref errCode);
                if (errCode != 0)
                {
                    return CusSecurity.createErrResultType(errCode);
                }
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "证书获取完成.");

                string assono = Convert.ToString(args["assono"]);

                string rootPath = args.ContainsKey("rootPath") ? Convert.ToString(args["rootPath"]).Trim() : string.Empty;

                string cookies = args.ContainsKey("cookies") ? Convert.ToString(args["cookies"]).Trim() : string.Empty;

                // Only the exact strings "Y" and "y" enable replace. string.Equals on an object
                // returns false for non-strings, so a boolean true leaves replace off.
                bool replace = args.ContainsKey("replace") ? ("Y".Equals(args["replace"]) || "y".Equals(args["replace"])) : false;
                string destDir = (args.ContainsKey("destDir") ? Convert.ToString(args["destDir"]) : string.Empty);
                // The directory is created once for the batch, and every file's output goes there
                // unless AddSign writes a different one back through the ref argument.
                destDir = GetPdfSignSaveDir(destDir, cardId);
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "输入目录:destDir=" + destDir);
            
                Dictionary<string, object> ret = new Dictionary<string, object>();
                ret["assono"] = assono;
                // The summary echoes the effective replace flag as "Y" or "N", not the raw
                // argument.
                ret["replace"] = (replace ? "Y" : "N");
                List<Dictionary<string, object>> retFileList = new List<Dictionary<string, object>>();
                ret["filesInfo"] = retFileList;
                bool globalResult = true;

                for (int i = 0; i < filesInfo.Length; i++)
                {
                    ResultType tmpResultType = new ResultType();
                    Dictionary<string, object> retFileInfo1 = new Dictionary<string, object>();
                    retFileList.Add(retFileInfo1);

                    Dictionary<string, object> fileInfo1 = (Dictionary<string, object>)filesInfo[i];
                    string filePath = Convert.ToString(fileInfo1["filePath"]);
                    filePath = FileUtils.FormatPath(rootPath, filePath);
                    retFileInfo1["filePath"]=filePath;
                    if (cookies != null && (!string.IsNullOrEmpty(cookies)))
                    {
                        retFileInfo1["cookies"] = cookies;
                    }
                    string errMsg = string.Empty;
                    bool bDelTempFile = true;
                    bool byPath = true;
                    // As in PdfFileBatchCheck, the entry holding filePath and cookies is what
                    // GetFilePathOrContent reads.
                    FilePathOrContent filePath1 = GetFilePathOrContent(ref tmpResultType, ref errMsg, ref byPath, ref bDelTempFile, retFileInfo1);
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "获取文件" + i + "执行完成.");
                    if (filePath1 == null)
                    {
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件" + i + "为空.");
                        globalResult = false;
                        retFileInfo1["status"] = "-1";
                        retFileInfo1["pdfSignedFilePath"]="";
                        // pdfInfo receives the first error message GetFilePathOrContent added.
                        retFileInfo1["pdfInfo"]=((IList<object>)tmpResultType.Error)[0];
                        continue;
                    }
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件" + i + "PDF不做检查,准备加签...filePath=" + filePath);
                    string fileName = string.Empty;
                    // A per-file fileName wins; otherwise the source name is used, or the SHA-1
                    // hex name for downloaded content. Two entries that end up with the same name
                    // target the same output path in the shared directory.
                    if (fileInfo1.ContainsKey("fileName") && (!string.IsNullOrEmpty((string)fileInfo1["fileName"])))
                    {
                        fileName = (string)fileInfo1["fileName"];
                    }
                    else
                    {
                        if (byPath)
                        {
                            fileName = Path.GetFileName(filePath1.FileFullPath);
                        }
                        else
                        {
                            byte[] sha1Byte = SHA1.Create().ComputeHash(filePath1.FileContent);
                            fileName = BitConverter.ToString(sha1Byte).Replace("-", "") + ".pdf";
                        }
                    }
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件" + i + "加签后文件名fileName=" + fileName);

                    // The signing time, Edoc_code and Edoc_Name come from each file's entry rather
                    // than from args, so files in one batch may differ.
                    string signTime = (fileInfo1.ContainsKey("datetiem") ? Convert.ToString(fileInfo1["datetiem"]) : string.Format("{0:yyyyMMddHHmmss}", DateTime.Now));

                    string edoc_code_ID = Convert.ToString(fileInfo1["Edoc_code"]);
                    string strEdoc_Name = fileInfo1.ContainsKey("Edoc_Name") ? Convert.ToString(fileInfo1["Edoc_Name"]) : string.Empty;

                    string hash = string.Empty;
                    // destDir is passed by ref and shared by the loop, so any directory AddSign
                    // writes back carries over to the later files.
                    bool ret1 = SignPdfAPI.AddSign(fileName, filePath1.FileFullPath, filePath1.FileContent, certHEX, signTime, edoc_code_ID, strEdoc_Name, ref hash, ref errMsg, ref destDir);

                    if (!ret1 || (errMsg != null && errMsg.Length > 0))
                    {
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件" + i + "加签失败");
                        globalResult = false;
                        // Status "-2" marks a failure after the file was obtained, as opposed to
                        // "-1" for fetch failures. pdfInfo carries AddSign's errMsg.
                        retFileInfo1["status"] = "-2";
                        retFileInfo1["pdfSignedFilePath"] = "";
                        retFileInfo1["pdfInfo"] = errMsg;
                        continue;
                    }

                    // The signed file must exist at destDir plus fileName. The path is still
                    // reported so the caller can see where it was expected.
                    if (!File.Exists(FileUtils.FormatPath(destDir, fileName)))
                    {
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件" + i + "加签后文件未找到");
                        globalResult = false;
                        retFileInfo1["status"] = "-2";
                        retFileInfo1["pdfSignedFilePath"] = FileUtils.FormatPath(destDir, fileName);
                        retFileInfo1["pdfInfo"] = "临时文件" + FileUtils.FormatPath(destDir, fileName) + "不存在!";
                        continue;
                    }

                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件" + i + "加签处理成功");
                    // The replace order is: the source becomes <path>.bak, the signed file is
                    // moved onto the source path, then the backup is deleted. Any exception in
                    // these steps yields status "-2", and the entry points at the signed file's
                    // expected location.
                    if (replace)
                    {
                        try
                        {
                            File.Move(filePath, filePath + ".bak");
                            File.Move(FileUtils.FormatPath(destDir, fileName), filePath);
                            File.Delete(filePath + ".bak");
                            logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "处理文件" + i + "的覆盖,从临时文件[" + FileUtils.FormatPath(destDir, fileName) + "]到[" + filePath + "]完成.");
                            File.Delete(FileUtils.FormatPath(destDir, fileName));
                            logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "处理文件" + i + "的覆盖,删除临时文件[" + FileUtils.FormatPath(destDir, fileName) + "]完成.");
                            retFileInfo1["status"] = "2";
                            retFileInfo1["pdfSignedFilePath"]=filePath;
                            retFileInfo1["pdfInfo"] = "加签完成.";
                        }
                        catch (Exception ex)
                        {
                            globalResult = false;
                            retFileInfo1["status"] = "-2";
                            retFileInfo1["pdfInfo"] = "覆盖失败." + ex.Message;
                            retFileInfo1["pdfSignedFilePath"]= FileUtils.FormatPath(destDir, fileName);
                            logger.WriteErrLog(MethodBase.GetCurrentMethod(), "处理文件" + i + "的覆盖,从临时文件[" + FileUtils.FormatPath(destDir, fileName) + "]到[" + filePath + "]失败.", ex);
                        }
                    }
                    else
                    {
                        // Without replace, the signed copy stays in the output directory and the
                        // source is left unchanged.
                        retFileInfo1["status"] = "2";
                        retFileInfo1["pdfSignedFilePath"]=FileUtils.FormatPath(destDir, fileName);
                        retFileInfo1["pdfInfo"] = "加签完成.";
                    }
                }

                resultType.Result = globalResult;
                if (globalResult)
                {
                    ((IList<object>)resultType.Data).Add(ret);
                }
                else
                {
                    ((IList<object>)resultType.Error).Add("PDF批量加签失败.");
                    ((IList<object>)resultType.Error).Add(CustomErrors.Err40100);
                    ((IList<object>)resultType.Error).Add(ret);
                }
                return resultType;
            }
            , "filesInfo", "$_assono", "$_sysname" //内容或内容路径均可
            );
        }

        /// <summary>
        /// Combines PdfFileBatchCheck and PdfFileBatchAddSign: each file is size-checked and run
        /// through CheckPdfCore, and only files that pass are signed. Card id, certificate and
        /// output directory are resolved once before the loop, so a card error fails the whole call
        /// before any file is touched. Entries carry the check fields plus pdfSignedFilePath.
        /// Status is "2" for signed, "-1" for a fetch, size or check failure, and "-2" for a
        /// signing or replace failure.
        /// </summary>
        public static ResultType PdfFileBatchCheckAndSign(Dictionary<string, object> args)
        {
            return CusSecurityTemplate.AutoVerifyPasswdInvoike(logger, args, delegate(ref ResultType resultType)
            {
                object[] filesInfo = (object[])args["filesInfo"];
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "待处理的内容长度:filesInfo.Length" + filesInfo.Length);
                string cardId;
                uint errCode = WSSPSecureAPI.SpcGetCardID(out cardId);
                if (errCode != 0)
                {
                    return CusSecurity.createErrResultType(errCode);
                }
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "卡号获取完成:cardId=" + cardId);

                string certHEX = GetCertHEX(cardId, ref errCode);
                if (errCode != 0)
                {
                    return CusSecurity.createErrResultType(errCode);
                }
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "证书获取完成.");

                string assono = Convert.ToString(args["assono"]);
                bool replace = args.ContainsKey("replace") ? ("Y".Equals(args["replace"]) || "y".Equals(args["replace"])) : false;
                bool blankBookAuthorityCheck = args.ContainsKey("blankBookAuthorityCheck") ? Convert.ToBoolean(args["blankBookAuthorityCheck"]) : false;
                string fileSize = args.ContainsKey("fileSize") ? Convert.ToString(args["fileSize"]).Trim() : string.Empty;

                string rootPath = args.ContainsKey("rootPath") ? Convert.ToString(args["rootPath"]).Trim() : string.Empty;

                string cookies = args.ContainsKey("cookies") ? Convert.ToString(args["cookies"]).Trim() : string.Empty;

                string destDir = (args.ContainsKey("destDir") ? Convert.ToString(args["destDir"]) : string.Empty);
                // Resolved once, with the same placeholder rules as elsewhere, after the card id
                // is known.
                destDir = GetPdfSignSaveDir(destDir, cardId);

                Dictionary<string, object> ret = new Dictionary<string, object>();
                ret["assono"] = assono;
                ret["replace"] = (replace ? "Y" : "N");
                List<Dictionary<string, object>> retFileList = new List<Dictionary<string, object>>();
                ret.Add("filesInfo", retFileList);
                bool globalResult = true;
                for (int i = 0; i < filesInfo.Length; i++)
                {
                    ResultType tmpResultType = new ResultType();
                    Dictionary<string, object> retFileInfo1 = new Dictionary<string, object>();
                    retFileList.Add(retFileInfo1);

                    Dictionary<string, object> fileInfo1 = (Dictionary<string, object>)filesInfo[i];
                    string filePath = Convert.ToString(fileInfo1["filePath"]);
                    filePath = FileUtils.FormatPath(rootPath, filePath);
                    retFileInfo1["filePath"]=filePath;
                    if (cookies != null && (!string.IsNullOrEmpty(cookies)))
                    {
                        retFileInfo1["cookies"] = cookies;
                    }
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "准备检查文件" + i + ":filePath=" + filePath);
                    string errMsg = string.Empty;
                    bool bDelTempFile = true;
                    bool byPath = true;

                    // The entry is again used as the argument dictionary, so filePath there
                    // already includes rootPath.
                    FilePathOrContent filePath1 = GetFilePathOrContent(ref tmpResultType, ref errMsg, ref byPath, ref bDelTempFile, retFileInfo1);
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "获取文件" + i + "执行完成.");
                    if (filePath1 == null)
                    {
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件" + i + "为空.");
                        globalResult = false;
                        retFileInfo1["status"] = "-1";
                        retFileInfo1["fileSizeCheckFlag"] = "-1";
                        retFileInfo1["pdfSignedFilePath"] = "";
                        retFileInfo1["pdfCheckInfo"]=new Dictionary<string, object>();
                        retFileInfo1["pdfFontsInfo"] = "";
                        // The fetch error message goes into pdfCheckExpInfo, mirroring
                        // PdfFileBatchCheck's layout plus an empty pdfSignedFilePath.
                        retFileInfo1["pdfCheckExpInfo"] = ((IList<object>)tmpResultType.Error)[0];
                        continue;
                    }
                    // Set before the optional size check so that entries skipping it still report
                    // a passed size.
                    retFileInfo1["fileSizeCheckFlag"] = "1";
                    if (fileSize != null && (!string.IsNullOrEmpty(fileSize)))
                    {
                        bool chkSizeResult = FileUtils.CompareFileSize(filePath, fileSize);
                        if (!chkSizeResult)
                        {
                            logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件" + i + "大小检查不通过.");
                            globalResult = false;
                            retFileInfo1["status"] = "-1";
                            retFileInfo1["fileSizeCheckFlag"] = "-1";
                            retFileInfo1["pdfSignedFilePath"]="";
                            retFileInfo1["pdfCheckInfo"]=new Dictionary<string, object>();
                            retFileInfo1["pdfFontsInfo"]="";
                            retFileInfo1["pdfCheckExpInfo"]="文件大小不符合要求.";
                            continue;
                        }
                    }

                    // The PDF is checked before any signing, so a failing check never produces a
                    // signed file.
                    tmpResultType = CheckPdfCore(ref tmpResultType, ref errMsg, filePath1.FileFullPath, filePath1.FileContent, blankBookAuthorityCheck);
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件" + i + "执行调用检查完成.");

                    // Only a passing check leads to signing. A failing file gets status "-1", with
                    // check details from Error slots 2 and 3 as in PdfFileBatchCheck.
                    if (tmpResultType.Result)
                    {
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件" + i + "PDF验证通过,准备加签...");
                        string fileName = string.Empty;
                        // Naming follows PdfFileBatchAddSign: per-file fileName, then the source
                        // name, then the SHA-1 hex of downloaded content.
                        if (fileInfo1.ContainsKey("fileName") && (!string.IsNullOrEmpty((string)fileInfo1["fileName"])))
                        {
                            fileName = (string)fileInfo1["fileName"];
                        }
                        else
                        {
                            if (byPath)
                            {
                                fileName = Path.GetFileName(filePath1.FileFullPath);
                            }
                            else
                            {
                                byte[] sha1Byte = SHA1.Create().ComputeHash(filePath1.FileContent);
                                fileName = BitConverter.ToString(sha1Byte).Replace("-", "") + ".pdf";
                            }
                        }
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件" + i + "加签后文件名fileName=" + fileName);

                        string signTime = (fileInfo1.ContainsKey("datetiem") ? Convert.ToString(fileInfo1["datetiem"]) : string.Format("{0:yyyyMMddHHmmss}", DateTime.Now));

                        string edoc_code_ID = Convert.ToString(fileInfo1["Edoc_code"]);
                        string strEdoc_Name = fileInfo1.ContainsKey("Edoc_Name") ? Convert.ToString(fileInfo1["Edoc_Name"]) : string.Empty;

                        string hash = string.Empty;
                        // destDir is passed by ref and shared across iterations, as in
                        // PdfFileBatchAddSign.
                        bool ret1 = SignPdfAPI.AddSign(fileName, filePath1.FileFullPath, filePath1.FileContent, certHEX, signTime, edoc_code_ID, strEdoc_Name, ref hash, ref errMsg, ref destDir);
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件" + i + "执行加签完成");
                        if (!ret1 || (errMsg != null && errMsg.Length > 0))
                        {
                            logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件" + i + "加签失败");
                            globalResult = false;

                            retFileInfo1["status"] = "-2";
                            // fileSizeCheckFlag stays "1" because the size check passed.
                            // pdfCheckExpInfo now carries AddSign's errMsg instead of check text,
                            // and the check details are cleared.
                            retFileInfo1["fileSizeCheckFlag"] = "1";
                            retFileInfo1["pdfSignedFilePath"]="";
                            retFileInfo1["pdfCheckInfo"]=new Dictionary<string, object>();
                            retFileInfo1["pdfFontsInfo"]="";
                            retFileInfo1["pdfCheckExpInfo"]=errMsg;
                            continue;
                        }

                        if (!File.Exists(FileUtils.FormatPath(destDir, fileName)))
                        {
                            logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件" + i + "加签后文件未找到");
                            globalResult = false;

                            retFileInfo1["status"] = "-2";
                            retFileInfo1["fileSizeCheckFlag"] = "1";
                            retFileInfo1["pdfSignedFilePath"]=FileUtils.FormatPath(destDir, fileName);
                            retFileInfo1["pdfCheckInfo"]=new Dictionary<string, object>();
                            retFileInfo1["pdfFontsInfo"]="";
                            retFileInfo1["pdfCheckExpInfo"]= "文件" + FileUtils.FormatPath(destDir, fileName)+ "不存在!";
                            continue;
                        }

                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件" + i + "加签处理成功");
                        // Replace uses the same .bak sequence as PdfFileBatchAddSign, but on
                        // success it also copies the check details from Data.
                        if (replace)
                        {
                            try
                            {
                                File.Move(filePath, filePath + ".bak");
                                File.Move(FileUtils.FormatPath(destDir, fileName), filePath);
                                File.Delete(filePath + ".bak");
                                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "处理文件" + i + "的覆盖,从临时文件[" + FileUtils.FormatPath(destDir, fileName) + "]到[" + filePath + "]完成.");
                                File.Delete(FileUtils.FormatPath(destDir, fileName));
                                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "处理文件" + i + "的覆盖,删除临时文件[" + FileUtils.FormatPath(destDir, fileName) + "]完成.");
                                retFileInfo1["status"] = "2";
                                retFileInfo1["pdfSignedFilePath"] = filePath;

                                // After a successful replace, the check details from Data[0] and
                                // Data[1] are still reported, as in the non-replace branch.
                                if (((IList<object>)tmpResultType.Data).Count > 0)
                                {
                                    Hashtable retData1 = (Hashtable)((IList<object>)tmpResultType.Data)[0];
                                    retFileInfo1["pdfCheckInfo"] = retData1;
                                }
                                if (((IList<object>)tmpResultType.Data).Count > 1)
                                {
                                    IDictionary<string, object> retData2 = (Dictionary<string, object>)((IList<object>)tmpResultType.Data)[1];
                                    retFileInfo1["pdfFontsInfo"] = retData2.ContainsKey("pdfFontsInfo") ? retData2["pdfFontsInfo"] : "";
                                    retFileInfo1["pdfCheckExpInfo"] = retData2.ContainsKey("pdfCheckExpInfo") ? retData2["pdfCheckExpInfo"] : "";
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.WriteErrLog(MethodBase.GetCurrentMethod(), "处理文件" + i + "的覆盖,从临时文件[" + FileUtils.FormatPath(destDir, fileName) + "]到[" + filePath + "]失败.", ex);
                                globalResult = false;
                                retFileInfo1["status"] = "-2";
                                retFileInfo1["pdfSignedFilePath"]=FileUtils.FormatPath(destDir, fileName);
 
                                if (((IList<object>)tmpResultType.Data).Count > 0)
                                {
                                    Hashtable retData1 = (Hashtable)((IList<object>)tmpResultType.Data)[0];
                                    retFileInfo1["pdfCheckInfo"] = retData1;
                                }
                                if (((IList<object>)tmpResultType.Data).Count > 1)
                                {
                                    IDictionary<string, object> retData2 = (Dictionary<string, object>)((IList<object>)tmpResultType.Data)[1];
                                    retFileInfo1["pdfFontsInfo"] = retData2.ContainsKey("pdfFontsInfo") ? retData2["pdfFontsInfo"] : "";
                                    retFileInfo1["pdfCheckExpInfo"] = retData2.ContainsKey("pdfCheckExpInfo") ? retData2["pdfCheckExpInfo"] : "";
                                     // When check text exists, the replace error is appended to
                                     // it. Without Data[1] the replace error alone is stored.
                                     retFileInfo1["pdfCheckExpInfo"] += ("覆盖失败." + ex.Message);
                                }
                                else
                                {
                                    retFileInfo1["pdfCheckExpInfo"] = "覆盖失败." + ex.Message;
                                }
                            }
                        }
                        else
                        {
                            // Without replace, the signed copy stays in destDir and the entry
                            // points there.
                            retFileInfo1["status"] = "2";
                            retFileInfo1["pdfSignedFilePath"]=FileUtils.FormatPath(destDir, fileName);
                           
                            if (((IList<object>)tmpResultType.Data).Count > 0)
                            {
                                Hashtable retData1 = (Hashtable)((IList<object>)tmpResultType.Data)[0];
                                retFileInfo1["pdfCheckInfo"] = retData1;
                            }
                            if (((IList<object>)tmpResultType.Data).Count > 1)
                            {
                                IDictionary<string, object> retData2 = (Dictionary<string, object>)((IList<object>)tmpResultType.Data)[1];
                                retFileInfo1["pdfFontsInfo"] = retData2.ContainsKey("pdfFontsInfo") ? retData2["pdfFontsInfo"] : "";
                                retFileInfo1["pdfCheckExpInfo"] = retData2.ContainsKey("pdfCheckExpInfo") ? retData2["pdfCheckExpInfo"] : "";
                            }
                        }
                    }
                    else
                    {
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件" + i + "检查不通过.");
                        globalResult = false;
                        retFileInfo1["status"] = "-1";
                        // Same index-based reading of CheckPdfCore's Error slots as in
                        // PdfFileBatchCheck; slots that are absent leave the fields unset.
                        if (((IList<object>)tmpResultType.Error).Count>2)
                        {
                            Hashtable retData1 = (Hashtable)((IList<object>)tmpResultType.Error)[2];
                            retFileInfo1["pdfCheckInfo"] =retData1;
                        }
                        if (((IList<object>)tmpResultType.Error).Count>3)
                        {
                             IDictionary<string, object> retData2 = (Dictionary<string, object>)((IList<object>)tmpResultType.Error)[3];
                        retFileInfo1["pdfFontsInfo"] = retData2.ContainsKey("pdfFontsInfo") ? retData2["pdfFontsInfo"] : "";
                        retFileInfo1["pdfCheckExpInfo"] = retData2.ContainsKey("pdfCheckExpInfo") ? retData2["pdfCheckExpInfo"] : "";
                            
                        }
                    }
                }

                resultType.Result = globalResult;
                if (globalResult)
                {
                    ((IList<object>)resultType.Data).Add(ret);
                }
                else
                {
                    ((IList<object>)resultType.Error).Add("PDF批量检查或加签失败.");
                    ((IList<object>)resultType.Error).Add(CustomErrors.Err40000);
                    ((IList<object>)resultType.Error).Add(ret);
                }
                return resultType;
            }
            , "filesInfo", "$_assono", "$_sysname" //内容或内容路径均可
            );
        }

        /// <summary>
        /// Signs a PDF held as Base64 inside one XML file. The node at FileContent_nodepath is
        /// decoded and signed through a temporary file named by its SHA-1 hash in the card's Data
        /// folder. The signed file is read back, re-encoded and written into the same node.
        /// Edoc_code and the optional Edoc_Name come from other nodes of the same document. The XML
        /// is saved over the source when replace is "Y" or "y", otherwise to a new file named with
        /// suffix_rule.
        /// </summary>
        public static ResultType PdfXmlAddSign(Dictionary<string, object> args)
        {
            return CusSecurityTemplate.AutoVerifyPasswdInvoike(logger, args, delegate(ref ResultType resultType)
            {
                string xmlFile = (string)args["filePath"];
                XmlDocument xmlDocument = new XmlDocument();
                // Setting XmlResolver to null keeps Load from fetching external DTDs or entities
                // referenced by the file.
                xmlDocument.XmlResolver = null;
                try
                {
                    // Any load or parse error is reported with Err60001 and the exception logged;
                    // nothing else has happened yet.
                    xmlDocument.Load(xmlFile);
                }
                catch (Exception ex)
                {
                    resultType.Result = false;
                    resultType.addError("Xml文件[" + xmlFile + "]读取或解析错误.");
                    resultType.addError(BaseCompErrors.Err60001);
                    logger.WriteErrLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), ex);
                    return resultType;
                }

                string pdfContentBase64NodePath = (string)args["FileContent_nodepath"];
                // The node must exist; the path format is whatever XmlUtils.HasNode and
                // GetXmlNodeData accept.
                if (!XmlUtils.HasNode(xmlDocument, pdfContentBase64NodePath))
                {
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "PDF节点:" + pdfContentBase64NodePath + "不存在, 文件xmlFile=" + xmlFile);
                    resultType.Result = false;
                    resultType.addError("文件" + xmlFile + "中未找到节点" + pdfContentBase64NodePath + "");
                    resultType.addError(BaseCompErrors.Err50000);
                    
                    return resultType;
                }
                

               string pdfContentBase64;
                pdfContentBase64 = pdfContentBase64=XmlUtils.GetXmlNodeData(xmlDocument, pdfContentBase64NodePath);
                // Empty node text is rejected separately from the missing-node case above, so the
                // caller can tell the two apart.
                if (pdfContentBase64==null || string.IsNullOrEmpty(pdfContentBase64))
                {
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "PDF数据节点内容获取为null,节点:" + pdfContentBase64NodePath + ", 文件xmlFile=" + xmlFile);
                    resultType.Result = false;
                    resultType.addError("文件" + xmlFile + "中获取节点" + pdfContentBase64NodePath + "的内容为null");
                    resultType.addError(BaseCompErrors.Err50000);

                    return resultType;
                }
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "PDF的Base64数据获取正常");
                byte[] pdfContent = new byte[0];
                try
                {
                    // Invalid Base64 makes FromBase64String throw, which is reported with
                    // Err30100.
                    pdfContent = Convert.FromBase64String(pdfContentBase64);
                }
                catch (Exception ex)
                {
                    resultType.Result = false;
                    resultType.addError("Base64或者PEM编码解析错误.");
                    resultType.addError(BaseCompErrors.Err30100);
                    logger.WriteErrLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), ex);
                    return resultType;
                }
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "PDF的Base64数据解码正常,pdfContent.Length" + pdfContent.Length);

                // The signing time comes from datetiem or the local clock as yyyyMMddHHmmss, as in
                // PdfAddSign.
                string signTime = (args.ContainsKey("datetiem") ? Convert.ToString(args["datetiem"]) : string.Format("{0:yyyyMMddHHmmss}", DateTime.Now));

                string edoc_code_ID_NodePath = (string)args["Edoc_code_nodepath"];

                string strEdoc_Name_NodePath = args.ContainsKey("Edoc_Name_nodepath") ? Convert.ToString(args["Edoc_Name_nodepath"]) : string.Empty;

                // Only Edoc_code's node is mandatory; a missing one stops the call with Err50000.
                if (!XmlUtils.HasNode(xmlDocument, edoc_code_ID_NodePath))
                {
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "PDF节点:" + edoc_code_ID_NodePath + "不存在, 文件xmlFile=" + xmlFile);
                    resultType.Result = false;
                    resultType.addError("文件" + xmlFile + "中未找到节点" + edoc_code_ID_NodePath + "");
                    resultType.addError(BaseCompErrors.Err50000);
                    return resultType;
                }

                string edoc_code_ID = XmlUtils.GetXmlNodeData(xmlDocument, edoc_code_ID_NodePath);

                // Edoc_Name is empty when no node path is given or when that node does not exist.
                string strEdoc_Name = ((strEdoc_Name_NodePath == null || string.IsNullOrEmpty(strEdoc_Name_NodePath)) ? string.Empty : (XmlUtils.HasNode(xmlDocument, strEdoc_Name_NodePath) ? XmlUtils.GetXmlNodeData(xmlDocument, strEdoc_Name_NodePath) : string.Empty));

                string cardId;
                // The card and certificate are read only after the XML has been validated, so
                // malformed XML fails before the card is touched.
                uint errCode = WSSPSecureAPI.SpcGetCardID(out cardId);
                if (errCode != 0)
                {
                    return CusSecurity.createErrResultType(errCode);
                }
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "卡号获取完成:cardId=" + cardId);
                string certHEX = GetCertHEX(cardId, ref errCode);
                if (errCode != 0)
                {
                    return CusSecurity.createErrResultType(errCode);
                }
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "证书获取完成.");

                // No destDir is accepted here; the temporary signed PDF always goes to the default
                // per-card Data folder.
                string outDir = GetPdfSignSaveDir(string.Empty, cardId);
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "输出临时目录:destDir=" + outDir);

                // The temporary name is the SHA-1 hex of the decoded PDF plus ".pdf", 40 hex
                // digits, as in PdfAddSign.
                byte[] sha1Byte = SHA1.Create().ComputeHash(pdfContent);
                string fileName = BitConverter.ToString(sha1Byte).Replace("-", "") + ".pdf";

                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "输出临时文件名:fileName=" + fileName);
                string errMsg = string.Empty;
                string hash = string.Empty;
                // The path is null, so AddSign works from the decoded bytes. outDir is passed by
                // ref like destDir elsewhere.
                bool ret = SignPdfAPI.AddSign(fileName, null, pdfContent, certHEX, signTime, edoc_code_ID, strEdoc_Name, ref hash, ref errMsg, ref outDir);
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "加签指令执行完成.");
                if (!ret || (errMsg != null && errMsg.Length > 0))
                {
                    resultType.Result = false;
                    resultType.addError(errMsg);
                    resultType.addError(CustomErrors.Err60010);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }

                // The signed PDF must exist at outDir plus fileName before it can be read back
                // into the XML.
                if (!File.Exists(FileUtils.FormatPath(outDir, fileName)))
                {
                    resultType.Result = false;
                    resultType.addError("文件" + FileUtils.FormatPath(outDir, fileName) + "不存在!");
                    resultType.addError(BaseCompErrors.Err60001);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }

                byte[] pdfContentSigned = File.ReadAllBytes(FileUtils.FormatPath(outDir, fileName));

                string pdfContentBase64signed = Convert.ToBase64String(pdfContentSigned);
                pdfContentSigned = null;
                // A failure to delete the temporary PDF is logged and ignored, since the signed
                // bytes are already held as Base64.
                try
                {
                    File.Delete(FileUtils.FormatPath(outDir, fileName));
                }
                catch (Exception ex)
                {
                    logger.WriteErrLog(MethodBase.GetCurrentMethod(), "删除临时文件[" + FileUtils.FormatPath(outDir, fileName) + "]出错,程序继续执行.", ex);
                }

                bool replace = args.ContainsKey("replace") ? ("Y".Equals(args["replace"]) || "y".Equals(args["replace"])) : false;
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件替换标志:replace=" + replace);

                // SetXmlNodeData returning false means the node could not be updated. That is
                // reported with Err40010 and no file is written.
                if (XmlUtils.SetXmlNodeData(xmlDocument, pdfContentBase64NodePath, pdfContentBase64signed))
                {
                    string outXmlFile = null;
                    if (replace)
                    {
                        outXmlFile = xmlFile;
                    }
                    else
                    {
                        // suffix_rule replaces the last extension. With the default, "a.xml"
                        // becomes "a.xml.signed"; "sig" gets a dot prepended, so "a.xml" becomes
                        // "a.sig". A name whose only dot is its first character, such as ".x",
                        // keeps the whole name and gains the suffix, because only an index above
                        // zero counts.
                        string suffix_rule = (args.ContainsKey("suffix_rule") ? Convert.ToString(args["suffix_rule"]) : ".xml.signed");
                        if (!suffix_rule.StartsWith("."))
                        {
                            suffix_rule = "." + suffix_rule;
                        }
                        var dirAndFile = FileUtils.SplitDirAndFile(xmlFile);
                        // outDir defaults to the source XML's own folder, so the signed copy lands
                        // beside the original.
                        string outDir2 = (args.ContainsKey("outDir") ? Convert.ToString(args["outDir"]) : string.Empty);
                        if (outDir2 == null || string.IsNullOrEmpty(outDir2))
                        {
                            outDir2 = dirAndFile.Dir;
                        }
                        // A missing output directory is created, whether it came from outDir or
                        // from the source's folder.
                        if (!Directory.Exists(outDir2))
                        {
                            Directory.CreateDirectory(outDir2);
                        }

                        int lastSplitIndex = dirAndFile.FileName.LastIndexOf(".");
                        outXmlFile = (lastSplitIndex > 0) ? (dirAndFile.FileName.Substring(0, lastSplitIndex) + suffix_rule) : (dirAndFile.FileName + suffix_rule);
                        outXmlFile = FileUtils.FormatPath(outDir2, outXmlFile);
                    }

                    try
                    {
                        // Save errors are reported with the source file name, not with outXmlFile.
                        xmlDocument.Save(outXmlFile);
                    }
                    catch (Exception ex)
                    {
                        resultType.Result = false;
                        resultType.addError("Xml文件[" + xmlFile + "]写入或覆盖错误.");
                        resultType.addError(BaseCompErrors.Err60001);
                        logger.WriteErrLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), ex);
                        return resultType;
                    }


                    resultType.Result = true;

                    // Hash is whatever AddSign returned through its ref argument. Path is the
                    // saved XML file, not a PDF.
                    Dictionary<string, string> resultHash = new Dictionary<string, string>();
                    resultType.addData(resultHash);
                    resultHash["Hash"] = hash;
                    resultHash["Path"] = outXmlFile;
                    return resultType;
                }
                resultType.Result = false;
                resultType.addError("Xml中的内容修改失败!");
                resultType.addError(CustomErrors.Err40010);
                return resultType;
            }
            , "$_filePath", "$_FileContent_nodepath", "$_Edoc_code_nodepath"
            );
        }



        /// <summary>
        /// Applies the PdfXmlAddSign steps to every XML in filesInfo, each path joined with the
        /// optional rootPath. Node paths, signing time, suffix_rule, outDir and replace come once
        /// from args and apply to all files, and the certificate is fetched once before the loop.
        /// Each entry reports status "2" with outFilePath, expInfo and Hash on success, or "-2"
        /// with expInfo describing the first failing step. Any failure makes the whole Result
        /// false.
        /// </summary>
        public static ResultType PdfXmlBatchAddSign(Dictionary<string, object> args)
        {
            return CusSecurityTemplate.AutoVerifyPasswdInvoike(logger, args, delegate(ref ResultType resultType)
            {
                object[] filesInfo = (object[])args["filesInfo"];
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "待处理的内容长度:filesInfo.Length" + filesInfo.Length);
                string pdfContentBase64NodePath = (string)args["FileContent_nodepath"];

                // One signing time is used for the whole batch and is echoed in the summary under
                // datetiem.
                string signTime = (args.ContainsKey("datetiem") ? Convert.ToString(args["datetiem"]) : string.Format("{0:yyyyMMddHHmmss}", DateTime.Now));

                string rootPath = args.ContainsKey("rootPath") ? Convert.ToString(args["rootPath"]).Trim() : string.Empty;

                string edoc_code_ID_NodePath = (string)args["Edoc_code_nodepath"];

                string strEdoc_Name_NodePath = args.ContainsKey("Edoc_Name_nodepath") ? Convert.ToString(args["Edoc_Name_nodepath"]) : string.Empty;

                // A suffix without a leading dot gets one, so "sig" and ".sig" behave the same.
                string suffix_rule = (args.ContainsKey("suffix_rule") ? Convert.ToString(args["suffix_rule"]) : ".xml.signed");
                if (!suffix_rule.StartsWith("."))
                {
                    suffix_rule = "." + suffix_rule;
                }

                bool replace= args.ContainsKey("replace") ? ("Y".Equals(args["replace"]) || "y".Equals(args["replace"])) : false;

                string cardId;
                uint errCode = WSSPSecureAPI.SpcGetCardID(out cardId);
                if (errCode != 0)
                {
                    return CusSecurity.createErrResultType(errCode);
                }
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "卡号获取完成:cardId=" + cardId);
                string certHEX = GetCertHEX(cardId, ref errCode);
                if (errCode != 0)
                {
                    return CusSecurity.createErrResultType(errCode);
                }
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "证书获取完成.");

                // All temporary PDFs go to the default per-card Data folder, one at a time, each
                // deleted after it is read back.
                string outDir = GetPdfSignSaveDir(string.Empty, cardId);
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "输出临时目录:destDir=" + outDir);

                Dictionary<string, object> ret = new Dictionary<string, object>();
                ret["replace"] = (replace ? "Y" : "N");
                ret["datetiem"]= signTime;
                // suffix_rule is reported only when it was used, that is when files are written
                // beside the source instead of replacing it.
                if (!replace)
                {
                    ret["suffix_rule"]=suffix_rule;
                }
                
                List<Dictionary<string, object>> retFileList = new List<Dictionary<string, object>>();
                ret["filesInfo"]=retFileList;
                bool globalResult = true;
                // Each step ends with continue on failure, so one bad file never stops the rest.
                // Its entry then keeps only filePath, status and expInfo.
                for (int i = 0; i < filesInfo.Length; i++)
                {
                    
                    Dictionary<string, object> retFileInfo1 = new Dictionary<string, object>();
                    retFileList.Add(retFileInfo1);

                    Dictionary<string, object> fileInfo1 = (Dictionary<string, object>)filesInfo[i];

                    string xmlFile = Convert.ToString(fileInfo1["filePath"]);
                    xmlFile = FileUtils.FormatPath(rootPath, xmlFile);
                    retFileInfo1["filePath"]=xmlFile;
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "准备读取文件" + i + ":filePath=" + xmlFile);
                    // A fresh document per file with XmlResolver null, as in PdfXmlAddSign, so
                    // external references are not fetched.
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.XmlResolver = null;
                    try
                    {
                        xmlDocument.Load(xmlFile);
                    }
                    catch (Exception ex)
                    {
                        globalResult = false;
                        retFileInfo1["status"] = "-2";
                        retFileInfo1["expInfo"]="Xml文件[" + xmlFile + "]加载失败." + ex.Message;
                        logger.WriteErrLog(MethodBase.GetCurrentMethod(), "第" + i + "个" + ((string)retFileInfo1["expInfo"]), ex);
                        continue;
                    }

                    if (!XmlUtils.HasNode(xmlDocument, pdfContentBase64NodePath))
                    {
                        globalResult = false;
                        retFileInfo1["status"] = "-2";
                        retFileInfo1["expInfo"]="文件[" + xmlFile + "]中未找到节点" + pdfContentBase64NodePath + "";
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "第" + i + "个" + ((string)retFileInfo1["expInfo"]));
                        continue;
                    }

                    string pdfContentBase64 = pdfContentBase64 = XmlUtils.GetXmlNodeData(xmlDocument, pdfContentBase64NodePath);
                    if (pdfContentBase64 == null || string.IsNullOrEmpty(pdfContentBase64))
                    {
                        globalResult = false;
                        retFileInfo1["status"] = "-2";
                        retFileInfo1["expInfo"]="Xml文件[" + pdfContentBase64NodePath + "]节点内容获取失败,或节点内容为空.";
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "第" + i + "个" + ((string)retFileInfo1["expInfo"]));
                        continue;
                    }
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "第" + i + "个Xml文件的PDF节点[" + pdfContentBase64NodePath + "]的Base64数据获取正常");
                    byte[] pdfContent = new byte[0];
                    try
                    {
                        pdfContent = Convert.FromBase64String(pdfContentBase64);
                    }
                    catch (Exception ex)
                    {
                        globalResult = false;
                        retFileInfo1["status"] = "-2";

                        retFileInfo1["expInfo"]="Xml文件[" + pdfContentBase64NodePath + "]Base64或者PEM编码解析错误." + ex.Message;
                        // The undecodable node text is logged in full at info level before the
                        // error entry, so the bad input can be inspected.
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "第" + i + "个Xml文件[" + pdfContentBase64NodePath + "]节点内容是:" + pdfContentBase64);
                        logger.WriteErrLog(MethodBase.GetCurrentMethod(), "第" + i + "个" + ((string)retFileInfo1["expInfo"]), ex);
                        continue;
                    }
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "第" + i + "个Xml的PDF节点的Base64数据解码正常,pdfContent.Length" + pdfContent.Length);

                    if (!XmlUtils.HasNode(xmlDocument, edoc_code_ID_NodePath))
                    {
                        globalResult = false;
                        retFileInfo1["status"] = "-2";
                        retFileInfo1["expInfo"]="文件[" + xmlFile + "]中未找到节点" + edoc_code_ID_NodePath + "";
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "第" + i + "个" + ((string)retFileInfo1["expInfo"]));
                        continue;
                    }
                    string edoc_code_ID = XmlUtils.GetXmlNodeData(xmlDocument, edoc_code_ID_NodePath);
                    string strEdoc_Name = ((strEdoc_Name_NodePath == null || string.IsNullOrEmpty(strEdoc_Name_NodePath)) ? string.Empty : (XmlUtils.HasNode(xmlDocument, strEdoc_Name_NodePath) ? XmlUtils.GetXmlNodeData(xmlDocument, strEdoc_Name_NodePath) : string.Empty));

                    // Same SHA-1 temporary naming as PdfXmlAddSign. Identical PDF content in two
                    // files gives the same name, but files are handled one after another and each
                    // temporary file is deleted before the next.
                    byte[] sha1Byte = SHA1.Create().ComputeHash(pdfContent);
                    string fileName = BitConverter.ToString(sha1Byte).Replace("-", "") + ".pdf";

                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "输出临时文件名:fileName=" + fileName);
                    string errMsg = string.Empty;
                    string hash = string.Empty;
                    // outDir is passed by ref and shared by the loop, so a directory AddSign
                    // writes back is used for later files.
                    bool ret1 = SignPdfAPI.AddSign(fileName, null, pdfContent, certHEX, signTime, edoc_code_ID, strEdoc_Name, ref hash, ref errMsg, ref outDir);
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "加签指令执行完成.");
                    if (!ret1 || (errMsg != null && errMsg.Length > 0))
                    {
                        globalResult = false;
                        retFileInfo1["status"] = "-2";
                        retFileInfo1["expInfo"]=errMsg;
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "第" + i + "个Xml, " + ((string)retFileInfo1["expInfo"]));
                        continue;
                    }

                    if (!File.Exists(FileUtils.FormatPath(outDir, fileName)))
                    {
                        globalResult = false;
                        retFileInfo1["status"] = "-2";
                        retFileInfo1["expInfo"]="PDF临时文件" + FileUtils.FormatPath(outDir, fileName) + "不存在!";
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "第" + i + "个Xml, " + ((string)retFileInfo1["expInfo"]));
                        continue;
                    }

                    byte[] pdfContentSigned = File.ReadAllBytes(FileUtils.FormatPath(outDir, fileName));

                    string pdfContentBase64signed = Convert.ToBase64String(pdfContentSigned);
                    pdfContentSigned = null;
                    try
                    {
                        File.Delete(FileUtils.FormatPath(outDir, fileName));
                    }
                    catch (Exception ex)
                    {
                        logger.WriteErrLog(MethodBase.GetCurrentMethod(), "处理第" + i + "个Xml,删除临时文件[" + FileUtils.FormatPath(outDir, fileName) + "]出错,程序继续执行.", ex);
                    }

                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件替换标志:replace=" + replace);

                    if (XmlUtils.SetXmlNodeData(xmlDocument, pdfContentBase64NodePath, pdfContentBase64signed))
                    {
                        string outXmlFile = null;
                        if (replace)
                        {
                            outXmlFile = xmlFile;
                        }
                        else
                        {
                            // outDir is read inside the loop. When it is empty, each output goes
                            // beside its own source XML.
                            string outDir2 = (args.ContainsKey("outDir") ? Convert.ToString(args["outDir"]) : string.Empty);
                            var dirAndFile = FileUtils.SplitDirAndFile(xmlFile);
                            if (outDir2 == null || string.IsNullOrEmpty(outDir2))
                            {
                                outDir2 = dirAndFile.Dir;
                            }
                            if (!Directory.Exists(outDir2))
                            {
                                Directory.CreateDirectory(outDir2);
                            }

                            int lastSplitIndex = dirAndFile.FileName.LastIndexOf(".");
                            outXmlFile = (lastSplitIndex > 0) ? (dirAndFile.FileName.Substring(0, lastSplitIndex) + suffix_rule) : (dirAndFile.FileName + suffix_rule);
                            outXmlFile = FileUtils.FormatPath(outDir2, outXmlFile);
                        }

                        try
                        {
                            xmlDocument.Save(outXmlFile);
                        }
                        catch (Exception ex)
                        {
                            globalResult = false;
                            retFileInfo1["status"] = "-2";
                            retFileInfo1["expInfo"]="Xml文件[" + xmlFile + "]写入或覆盖错误." + ex.Message;
                            logger.WriteErrLog(MethodBase.GetCurrentMethod(), "第" + i + "个" + ((string)retFileInfo1["expInfo"]), ex);
                            continue;
                        }


                        // Success fields are set only after Save returned, so status "2" always
                        // means the XML is on disk at outFilePath.
                        retFileInfo1["status"] = "2";
                        retFileInfo1["outFilePath"]=outXmlFile;
                        retFileInfo1["expInfo"] = "执行成功!";

                        retFileInfo1["Hash"]=hash ;

                        // continue skips the failure lines below, which run only when
                        // SetXmlNodeData returns false.
                        continue;
                    }
                    globalResult = false;
                    retFileInfo1["status"] = "-2";
                    retFileInfo1["expInfo"]="Xml内容修改失败!";
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "第" + i + "个" + ((string)retFileInfo1["expInfo"]));
                }

                // The summary, including every file's entry, goes to Data on full success or to
                // Error after a message and Err40010.
                resultType.Result = globalResult;
                if (globalResult)
                {
                    ((IList<object>)resultType.Data).Add(ret);
                }
                else
                {
                    ((IList<object>)resultType.Error).Add("Xml结构的PDF批量签名失败.");
                    ((IList<object>)resultType.Error).Add(CustomErrors.Err40010);
                    ((IList<object>)resultType.Error).Add(ret);
                }
                return resultType;
            }
            , "filesInfo", "$_FileContent_nodepath", "$_Edoc_code_nodepath"
            );
        }

        /// <summary>
        /// Signs every XML file directly inside rootPath by building a filesInfo list and passing
        /// it to PdfXmlBatchAddSign with the same args. The first template call only validates the
        /// arguments and collects the file names; if it fails, its result is returned as is. Paths
        /// are stored relative to rootPath because the batch method joins them with rootPath again.
        /// </summary>
        public static ResultType PdfXmlDirAddSign(Dictionary<string, object> args)
        {
            //获取目录下所有的文件
            List<Dictionary<string, object>> fileList = new List<Dictionary<string, object>>();

            // fileList is declared outside the delegate so the names collected inside remain
            // available after the template returns.
            ResultType dirResult = BaseTemplate.CheckArgsInvoike(logger, args, delegate(ref ResultType resultType)
            {
                // rootPath is normalized and given a trailing slash so that the prefix test below
                // matches whole folder names.
                string rootPath = Convert.ToString(args["rootPath"]).Trim();
                FileUtils.FormatPath(ref rootPath);
                if (!rootPath.EndsWith("/"))
                {
                    rootPath = rootPath + "/";
                }

                // Directory.GetFiles without a pattern lists only this folder's files, not
                // subfolders, and throws if the folder does not exist.
                string[] fileArray = Directory.GetFiles(rootPath);
                if (fileArray == null || fileArray.Length == 0)
                {
                    resultType.Result = false;
                    ((IList<object>)resultType.Error).Add("Xml结构的PDF整文件夹签名失败,未找到文件.");
                    ((IList<object>)resultType.Error).Add(BaseCompErrors.Err60001);
                    return resultType;
                }

                for (int i = 0; i < fileArray.Length; i++)
                {
                    string file1 = fileArray[i];
                    FileUtils.FormatPath(ref file1);
                    // Only names ending in .xml, compared without regard to case, are kept; every
                    // other file is logged and skipped.
                    if (!file1.EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase))
                    {
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "对整个文件夹下的文件签名,跳过文件[" + file1 + "]");
                        continue;
                    }
                    // Example: rootPath "D:/x/" and file "D:/x/a.xml" give "a.xml" once both are
                    // normalized. A path that does not start with rootPath is kept whole.
                    if (file1.StartsWith(rootPath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        file1 = file1.Substring(rootPath.Length);
                    }
                    Dictionary<string, object> fileInfo1 = new Dictionary<string, object>();
                    fileInfo1["filePath"]=file1;
                    fileList.Add(fileInfo1);
                }
                // Reached when the folder holds files but none of them end in .xml.
                if (fileList == null || fileList.Count == 0)
                {
                    resultType.Result = false;
                    ((IList<object>)resultType.Error).Add("Xml结构的PDF整文件夹签名失败,未找到文件.");
                    ((IList<object>)resultType.Error).Add(BaseCompErrors.Err60001);
                    return resultType;
                }

                resultType.Result = true;
                return resultType;
            },
              "$_rootPath", "$_FileContent_nodepath", "$_Edoc_code_nodepath"
            );
            if (!dirResult.Result)
            {
                return dirResult;
            }
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "查找目录中的文件完成,即将调用批量加签功能.");
            // Writes filesInfo into the caller's own args dictionary, which PdfXmlBatchAddSign
            // then reads along with the node paths and other keys.
            args["filesInfo"] = fileList.ToArray();
            return PdfXmlBatchAddSign(args);
        }

        /// <summary>
        /// Chooses and creates the output directory for signed PDFs. A null or blank dir0 becomes
        /// Data/&lt;cardID&gt; under the application base directory. Otherwise ${CardID} is
        /// replaced by the card id and ${Date} by today's local date in yyyyMMdd form; for example
        /// "out/${CardID}" with card id "C1" gives "out/C1/". The result always ends in "/" and
        /// exists on return, since CreateDirectory also creates missing parent folders.
        /// </summary>
        private static string GetPdfSignSaveDir(string dir0, string cardID)
        {
            if ((dir0 == null) || string.IsNullOrEmpty(dir0.Trim()))
            {
                dir0 = FileUtils.FormatPath(AppDomain.CurrentDomain.BaseDirectory, "Data", cardID);
            }
            else
            {
                if (dir0.Contains("${CardID}"))
                {
                    dir0 = dir0.Replace("${CardID}", cardID);
                }
                if (dir0.Contains("${Date}"))
                {
                    dir0 = dir0.Replace("${Date}", string.Format("{0:yyyyMMdd}", DateTime.Now));
                }
            }

            if (!dir0.EndsWith("/")) dir0 += "/";
            if (!Directory.Exists(dir0))
            {
                Directory.CreateDirectory(dir0);
            }
            return dir0;
        }

        /// <summary>
        /// Returns the signing certificate as uppercase hex, two digits per byte, so bytes 0x30
        /// 0x82 give "3082". The lock covers both lookup and fill, so concurrent callers for an
        /// uncached card read the device only once. A failed read returns empty with errCode set
        /// and caches nothing, while a null certificate caches an empty string. SpcGetSignCert
        /// takes no card argument; its result is filed under whatever cardID the caller passes.
        /// </summary>
        private static string GetCertHEX(string cardID, ref uint errCode)
        {
            lock (CertDic)
            {
                if (CertDic.ContainsKey(cardID))
                {
                    errCode = 0;
                    return CertDic[cardID];
                }

                byte[] cert;
                errCode = WSSPSecureAPI.SpcGetSignCert(out cert);
                if (errCode != 0)
                {
                    return string.Empty;
                }

                string certHEX = string.Empty;
                if (cert != null)
                {
                    for (int i = 0; i < cert.Length; i++)
                    {
                        // The X2 format pads each byte to two digits, so 0x05 becomes "05" and the
                        // hex length is always twice the certificate length.
                        certHEX += cert[i].ToString("X2");
                    }
                }
                CertDic[cardID] = certHEX;
                return certHEX;
            }
        }

        /// <summary>
        /// Appends at most one line to FontsInfoMeg. It walks the font tables in order and stops at
        /// the first one whose embedded value is "0", or, if embedded is not "0", whose subsetted
        /// value is "0". Null arrays and null entries are skipped. The text is informational only:
        /// callers store it in pdfFontsInfo without changing Result.
        /// </summary>
        private static void GetFontsInfo(string fileName, Hashtable[] htfont, ref StringBuilder FontsInfoMeg)
        {
            if (htfont != null)
            {
                foreach (Hashtable ht in htfont)
                {
                    if (ht != null)
                    {
                        if (ht["embedded"].ToString().Equals("0"))
                        {
                            FontsInfoMeg.Append("文件:" + fileName + " 没有嵌入字体信息.\n");
                            return;
                        }
                        if (ht["subsetted"].ToString().Equals("0"))
                        {
                            FontsInfoMeg.Append("文件:" + fileName + " 嵌入的字体集没有最小化.\n");
                            return;
                        }
                    }

                }
            }

            return;
        }

        /// <summary>
        /// Reads two comma-separated per-page flag strings, where a "0" at position i marks page
        /// i+1. In strict mode any flagged page makes the result false and adds a message naming
        /// those pages. Otherwise the same pages are only described and the result stays true.
        /// Either string being null returns false in both modes. Example: blankPage "1,0,1" in
        /// strict mode gives false and names page 2.
        /// </summary>
        private static bool CheckBlankBook(bool blankBookAuthorityCheck, string fileName, string blankPage, string resoLuTion, out StringBuilder strder)
        {
            bool result = true;
            strder = new StringBuilder();
            if ((blankPage == null) || (resoLuTion == null))
            {

                strder.Append("文件" + fileName + " 空白页分析串与分辨率串为空，无法解析文件\n");
                return false;
            }
            // The two strings are checked independently, so both a blank-page message and a
            // resolution message can be appended.
            string check1 = CheckStr(blankPage.Split(','));
            string check2 = CheckStr(resoLuTion.Split(','));
            if (blankBookAuthorityCheck)
            {
                if (check1 != string.Empty)
                {
                    strder.Append("按照海关2013年29号公告，下列电子文件不符合要求：\n文件'" + fileName + "'\n第 " + check1 + " 页是空白页，无法上传！");
                    result = false;
                }

                if (check2 != string.Empty)
                {
                    strder.Append("按照海关2013年29号公告，下列电子文件不符合要求：\n文件'" + fileName + "'\n第 " + check2 + " 页分辨率不能识别，无法上传！");
                    result = false;
                }
            }
            else
            {
                if (check1 != string.Empty)
                {
                    strder.Append("文件'" + fileName + "'第 " + check1 + " 页是空白页\n");
                    result = true;
                }

                if (check2 != string.Empty)
                {
                    strder.Append("文件'" + fileName + "'第 " + check2 + " 页分辨率不能识别\n");
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Lists the 1-based positions whose entry is exactly "0", joined with "、" and without a
        /// trailing separator. Example: {"1","0","1","0"} gives "2、4", and no zeros gives an empty
        /// string. Entries with surrounding spaces, such as " 0", do not match.
        /// </summary>
        public static string CheckStr(string[] str)
        {
            string rsStr = string.Empty;
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i].ToString() == "0")
                {
                    rsStr += (i + 1) + "、";
                }
            }
            if (rsStr != string.Empty)
            {
                // Removes the final separator, which is one character long.
                rsStr = rsStr.Substring(0, rsStr.Length - 1);
            }
            return rsStr;
        }

        /// <summary>
        /// Downloads url through HttpUtils.HttpDownload and accepts the bytes only if errMsg stays
        /// empty and the content passes the size and header tests. On any rejection it adds a
        /// message and code to resultType, logs it and returns false, after which
        /// GetFilePathOrContent returns null.
        /// </summary>
        private static bool GetHttpFile(MethodBase method, out byte[] fileContent, string url, string Method, string cookies, IDictionary<string, object> reqParams, ref ResultType resultType, ref string errMsg, ref bool bDelTempFile)
        {
            
            fileContent = HttpUtils.HttpDownload(url, Method, cookies, reqParams, ref errMsg);
            // A download error is taken from errMsg rather than from the returned bytes and is
            // reported with Err60002.
            if (errMsg!=null && (!string.IsNullOrEmpty(errMsg)))
            {
                resultType.Result = false;
                resultType.addError(errMsg);
                resultType.addError(BaseCompErrors.Err60002);
                logger.WriteInfoLog(method, "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return false;
            }
            if (fileContent.Length > 4)
            {
                // The first four bytes must equal these fixed header values. A mismatch logs the
                // whole download as Base64 and is reported as possibly not a PDF.
                if ((fileContent[0] != 0x25) ||
                  (fileContent[1] != 0x50) ||
                  (fileContent[2] != 0x44) ||
                  (fileContent[3] != 0x46))
                {
                    resultType.Result = false;
                    resultType.addError("从" + url + "下载的文件可能不是PDF格式.");
                    resultType.addError(BaseCompErrors.Err30200);
                    logger.WriteInfoLog(method, "从服务器下载到的内容(Base64):" + Convert.ToBase64String(fileContent));
                    logger.WriteInfoLog(method, "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return false;
                }
            }
            // Fewer than four bytes, including an empty download, is rejected as too small.
            if (fileContent.Length < 4)
            {
                resultType.Result = false;
                resultType.addError("下载为的文件过小fileContent.Length=" + fileContent.Length);
                resultType.addError(BaseCompErrors.Err30200);
                logger.WriteInfoLog(method, "从服务器下载到的内容(Base64):" + Convert.ToBase64String(fileContent));
                logger.WriteInfoLog(method, "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return false;
            }
            logger.WriteInfoLog(method, "PDF下载成功,文件大小为" + fileContent.Length);
            return true;
        }

        /// <summary>
        /// Resolves caller input into a FilePathOrContent holding either a path or bytes, never
        /// both. With byPath, a filePath starting with "http" (compared in lower case) is
        /// downloaded and turned into content; byPath and bDelTempFile are then set to false for
        /// the caller. A local path must exist. Without byPath, fileContent must be Base64. Every
        /// failure puts a message into resultType first and returns null.
        /// </summary>
        public static FilePathOrContent GetFilePathOrContent(
            ref ResultType resultType, ref string errMsg, ref bool byPath, ref bool bDelTempFile, Dictionary<string, object> args)
        {
            string filePath = null;
            byte[] fileContent = null;
            if (byPath)
            {
                filePath = (string)args["filePath"];
                if (filePath.ToLower().StartsWith("http"))
                {
                    //下载一下文件
                    string cookies = args.ContainsKey("cookies") ? (string)args["cookies"] : string.Empty ;
                    // Cookies are masked in the log, which shows only whether any were supplied.
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "使用http地址预览,url=" + filePath + " ,cookies=" + (string.IsNullOrEmpty(cookies) ? "" : "******"));
                    if (!GetHttpFile(MethodBase.GetCurrentMethod(), out fileContent, filePath, "GET", cookies, null, ref resultType, ref errMsg, ref bDelTempFile))
                    {
                        return null;
                    }
                    // Clearing filePath and setting byPath false makes the downloaded bytes look
                    // like content input to every caller. bDelTempFile false tells PdfAddSign to
                    // keep the signed file and return its path.
                    byPath = false;
                    bDelTempFile = false;
                    filePath = null;
                }
                else if (!File.Exists(filePath))
                {
                    resultType.Result = false;
                    resultType.addError("文件读取错误 文件[" + filePath + "]不存在");
                    resultType.addError(BaseCompErrors.Err60002);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return null;
                }
            }
            // fileContent == null separates real content input from the download case, which
            // already has bytes.
            if (!byPath && (fileContent == null))
            {
                string fileContentBase64 = args.ContainsKey("fileContent") ? (string)args["fileContent"] : null;
                if (fileContentBase64 == null)
                {
                    resultType.Result = false;
                    resultType.addError("args中fileContent不支持传入空白内容!");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return null;
                }
                try
                {
                    // An empty string passes the null test above and would decode to zero bytes.
                    // The entry points only get here with a non-empty fileContent.
                    fileContent = Convert.FromBase64String(fileContentBase64);
                }
                catch (Exception)
                {
                    resultType.Result = false;
                    resultType.addError("args中fileContent参数错误，无法进行base64解码！");
                    resultType.addError(BaseCompErrors.Err30100);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return null;
                }
            }
            // The path is null for content and download input, and the bytes are null for local
            // paths.
            return new FilePathOrContent(filePath, fileContent);
        }

        /// <summary>
        /// Shared compliance check used by PdfCheck and the batch check methods. It calls
        /// PdfFileCheck with false, requires a three-character retcode starting with "0", an empty
        /// errMsg and validStatus "1", then collects font text and runs CheckBlankBook. Success
        /// leaves Data as the table followed by the text table. A blank-page failure leaves Error
        /// as message, code, table and text table, and a bad retcode leaves message, code and
        /// table. resultType is both modified and returned.
        /// </summary>
        private static ResultType CheckPdfCore(ref ResultType resultType, ref string errMsg, string filePath, byte[] fileContent, bool blankBookAuthorityCheck)
        {
            Hashtable htp = SignPdfAPI.PdfFileCheck(filePath, fileContent, false, ref errMsg);
            if (htp == null || htp.Count == 0)
            {
                resultType.Result = false;
                if (string.IsNullOrEmpty(errMsg))
                {
                    resultType.addError("Pdf验签错误,件读取出错!");
                    resultType.addError(BaseCompErrors.Err60001);
                }
                else
                {
                    resultType.addError(errMsg);
                    resultType.addError(BaseCompErrors.Err30200);
                }
                logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return resultType;
            }

            string retcode = (string)htp["retcode"];
            // Example: retcode "000" with no errMsg enters this branch; "100" or any errMsg goes
            // to the else branch, which adds the table at Error index 2.
            if (retcode.StartsWith("0") && retcode.Length == 3 && string.IsNullOrEmpty(errMsg))
            {
                string validStatus = (string)htp["validStatus"];

                if (!"1".Equals(validStatus))
                {
                    string validMsg = retcode + " " + (htp.ContainsKey("validMsg") ? (string)htp["validMsg"] : "合规检查未通过!");
                    resultType.Result = false;
                    resultType.addError(validMsg);
                    resultType.addError(CustomErrors.Err40000);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                // This interim true is overwritten below by CheckBlankBook's answer.
                resultType.Result = true;

                IDictionary<string, object> hpt1 = new Dictionary<string, object>();
                StringBuilder sb1 = new StringBuilder();
                // As in PdfCheckSign, the font text goes into pdfFontsInfo but never affects
                // Result.
                Hashtable[] htpf = (Hashtable[])htp["fontsinfo"];
                GetFontsInfo(FileUtils.GetFileName(filePath), htpf, ref sb1);
                hpt1["pdfFontsInfo"]=sb1.ToString();

                string strblankpage = (string)htp["blankpage"];
                string resoLuTion = (string)htp["resolution"];
                StringBuilder sb2 = new StringBuilder();
                resultType.Result = CheckBlankBook(blankBookAuthorityCheck, FileUtils.GetFileName(filePath), strblankpage, resoLuTion, out sb2);
                hpt1["pdfCheckExpInfo"]=sb2.ToString();

                if (resultType.Result)
                {
                    resultType.addData(htp);
                    resultType.addData(hpt1);
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                // The failure order, message, code, table, text table, is what lets batch callers
                // read Error[2] and Error[3].
                resultType.addError("字体或空白页检查未通过!");
                resultType.addError(CustomErrors.Err40000);
                resultType.addError(htp);
                resultType.addError(hpt1);
                logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return resultType;
            }
            else
            {
                // Unlike PdfCheckSign, this branch also adds the table as a third Error entry, so
                // PdfFileBatchCheck can still report pdfCheckInfo.
                resultType.Result = false;
                resultType.addError(retcode + " " + (htp.ContainsKey("retmessage") ? (string)htp["retmessage"] : "验证失败!"));
                resultType.addError(CustomErrors.Err40000);
                resultType.addError(htp);
                logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return resultType;
            }
        }
    }
}
