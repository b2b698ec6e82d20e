/*
 * Prepares the PDF attachments of a declaration message for checking, signing and upload.
 * EdocRealation entries whose EdocCode starts with "0" count as PDF documents; the other entries
 * appear only in GenerateFileInfo. PreProcess first confirms each PDF exists in the temp folder.
 * It then fetches one serial per PDF through the supplied callback, writes a generated EdocID and
 * the serial into each entry, and passes the file to FileHelper.ReName. GetPdfFileInfo builds a
 * pdfinfo list from those entries, and the name helpers read from it, giving either serial-based
 * names (fileName) or the EdocCopId names (CopFileName). PdfFileCheck, PdfFileAddSign and
 * PdfFileUpdate each return a FailMessageModel response: flag "1" on success, or "0" with a fail
 * code.
 */
using MITEVEX.Imp.Common.Helper;
using MITEVEX.Imp.IFormProcessor;
using MITEVEX.Imp.Models;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Prism.PubSubEvents;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Collections.Generic;
using MITEVEX.Imp.FileUpload;
using System.Dynamic;
using MITEVEX.Interface;
namespace MITEVEX.Imp.Common
{
  /// <summary>
  /// Static and extension methods over a dynamic declaration message and a FormContext. The card
  /// service field is the only state, so all other data comes in through parameters or the message
  /// itself.
  /// </summary>
  public  static class EdocRealation
    {
        /// <summary>
        /// Resolved once when the class is first used, so a missing "CardService" registration
        /// fails every member of this class. The same instance is locked around card calls, so
        /// signing and batch checks never run at once; the declaration signature (021) shares it.
        /// </summary>
        public static ICardService iCardService = ServiceLocator.Current.GetInstance<ICardService>("CardService");

        /// <summary>
        /// 电子单证关联 预处理
        /// </summary>
        /// <param name="decMsg">报文</param>
        /// <param name="tempPath">临时路径</param>
        /// <param name="GetEdocIds">获取文件流水号</param>
        /// <param name="ClientId">客户端编号</param>
        /// <returns>返回XElement</returns>
        public static DynamicXElementWrapper PreProcess(dynamic decMsg, string tempPath, Func<int, dynamic> GetEdocIds, string ClientId)
        {
            // Starts as the default result object. It is returned unchanged when there are no
            // EdocRealation entries, and on the first failure it gets resultFlag "0", a fail code
            // and a message.
            dynamic retData = XElementHelper.NewDEResult();

            dynamic all = null;

            if (decMsg.EdocRealation != null)
            {
                all = decMsg.EdocRealation?.All();
            }

            // A message with no EdocRealation, or one whose All() gives null, ends here with the
            // default result and no files touched.
            if (all == null)
            {
                return retData;
            }

            int num = 0;

            // First pass only validates. Counting the PDF entries here gives the number of serials
            // to request, and a missing file stops the method before any serial is requested or
            // any file is renamed.
            foreach (var jEdoc in all)
            {
                if (((string)jEdoc.EdocCode).StartsWith(0.ToString()))
                {
                    num++;
                    
                    string edocId = (string)jEdoc.EdocCopId;
                    string fileName = string.Empty;
                    // Example: EdocCopId "scan1" is looked up as "scan1.pdf", while "scan1.pdf" is
                    // used as it is. The test is case-sensitive, so "scan1.PDF" is looked up as
                    // "scan1.PDF.pdf".
                    if (!edocId.EndsWith(".pdf"))
                    {
                        fileName = string.Format("{0}.pdf", edocId);
                    }
                    else
                    {
                        fileName = edocId;
                    }
                    if (!File.Exists(Path.Combine(tempPath, fileName)))
                    { 
                        //文件不存在
                        retData.resultFlag = 0.ToString();
                        retData.failCode = FailCodeEnum.PdfFileNotExist.ToString();
                        retData.failInfo = string.Format("{0} 文件不存在", fileName);
                        return retData;
                    }
                }
            }

            // One Data object is reused for every entry. ClientId and CustomMaster stay fixed,
            // while SN and EdocCode are overwritten before each GenerateDocId call.
            dynamic edocID = XElementHelper.NewDE("Data");
            edocID.ClientId = ClientId;
            edocID.CustomMaster = (string)decMsg.DecHead.CustomMaster;
            string EdocIDs = string.Empty;
            // With no PDF entries the callback is never called, EdocIDs stays empty and the second
            // pass adds nothing, so the result carries an empty file list.
            if (num > 0)
            {
                //参数：电子文档数量
                dynamic rsGet = GetEdocIds(num);
                // A null reply from the callback is treated as a service failure with its own fail
                // code, separate from a reply that reports failure itself.
                if (rsGet == null)
                {
                    retData.resultFlag = 0.ToString();
                    retData.failCode = FailCodeEnum.GetEdocIdsError.ToString();
                    retData.failInfo = "获取文件流水号服务出错！";
                    return retData;
                }
                // A reply whose resultFlag is not "1" is passed back to the caller as it is,
                // keeping the callback's own fail code and message.
                if ((string)rsGet.resultFlag != 1.ToString())
                {
                    return rsGet;
                }
                else
                {
                    // rsGet.retData holds JSON that is turned into an XElement. Its string value
                    // is used as the comma-separated serial list that is read by position below.
                    XElement retJson = JsonConvert.DeserializeObject<XElement>((string)rsGet.retData);
                    dynamic retEdocs = XElementHelper.AsDE(retJson);

                    EdocIDs = (string)(retEdocs);
                }
              
            }
            string fileNames = string.Empty;
            int i = 0;
            // Second pass over the same entries in the same order, so the PDF entries here line up
            // with the count requested above.
            foreach (var jEdoc in all)
            {
                if (((string)jEdoc.EdocCode).StartsWith(0.ToString()))
                { 
                    if (fileNames.Length > 0)
                    {
                        fileNames += ",";
                    }
                    string edocId = (string)jEdoc.EdocCopId;
                    string fileName = string.Empty;
                    if (!edocId.EndsWith(".pdf"))
                    {
                        fileName = string.Format("{0}.pdf", edocId);
                    }
                    else
                    {
                        fileName = edocId;
                    }
                    fileNames += fileName;

                    // i advances only for PDF entries. For example, the third PDF entry takes
                    // position 2 of EdocIDs even if non-PDF entries sit between the PDF entries.
                    string sn = EdocIDs.GetString(',', i++);
                    edocID.SN = sn;
                    edocID.EdocCode = (string)jEdoc.EdocCode;
                    // The entry is changed in place: EdocID gets the generated id, and
                    // EdocOwnerName gets the serial. GetPdfFileInfo later builds the pdfinfo
                    // fileName from EdocOwnerName.
                    jEdoc.EdocID = EdocRealation.GenerateDocId(edocID);
                    jEdoc.EdocOwnerName = sn;

                    // The source is the EdocCopId-based name checked in the first pass. The target
                    // is the serial, with ".pdf" added unless it already ends with it.
                    FileHelper.ReName(tempPath, fileName, sn.EndsWith(".pdf") ? sn : string.Format("{0}.pdf", sn));
                }
            }


            // The result lists the original EdocCopId-based file names joined with commas, not the
            // serial names.
            retData.retData = fileNames;

            return retData;
        }

        /// <summary>
        /// 生成电子单证编号
        /// </summary>
        /// <param name="data">单证数据</param>
        /// <returns></returns>
        public static string GenerateDocId(dynamic data)
        {
            // Reads four members of the Data object built by PreProcess. SN gets ".pdf" the same
            // way the file names do, so the id always ends in the file extension.
            string customMaster = data.CustomMaster;
            string edocCode = data.EdocCode;
            string clientId = data.ClientId;
            string SN = data.SN;
            if (!SN.EndsWith(".pdf"))
            {
                SN = string.Format("{0}.pdf", SN);
            }
            string row = string.Format("{0}{1}MITEVEX{2}{3}", customMaster, edocCode, clientId, SN);
            // The padding brings the id up to 64 characters. Example: CustomMaster "AB", EdocCode
            // "01", ClientId "C9" and SN "S1" give row "AB01MITEVEXC9S1.pdf", which is 19
            // characters long, so 45 zeros are added and the result is 64 characters.
            string num0 = "0".Repeat(64 - row.Length);

            // The zeros go between the "MITEVEX" literal and the client id, not at the end.
            return string.Format("{0}{1}MITEVEX{2}{3}{4}", customMaster, edocCode, num0, clientId, SN);
        }

        /// <summary>
        /// 电子单证关联 后处理
        /// 生成文件信息
        /// </summary>
        /// <param name="decMsg">报文</param>
        /// <returns></returns>
        public static DynamicXElementWrapper GenerateFileInfo(dynamic decMsg)
        {
            // Lists every EdocRealation entry, PDF or not, unlike the pdfinfo helpers. The file
            // name is read from EdocID, which PreProcess sets for PDF entries; other entries
            // supply whatever EdocID they already carry.
            DynamicXElementWrapper dyFileInfos = XElementHelper.NewDE("fileinfos");
            dynamic all = decMsg.EdocRealation.All();
            foreach (dynamic item in all)
            {

                string edocId = item.EdocID;
                
                string edocCode = item.EdocCode;
                // Each entry stamps the current local time to the second, so entries built in one
                // call can differ by a second.
                string datetime = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                dynamic all1 = dyFileInfos.AddChild("fileinfo");
                all1.fileName = edocId;
                all1.datetime = datetime;
                all1.Edoc_code = edocCode;
            }
            return dyFileInfos;
        }

        /// <summary>
        /// 获取pdf单证信息
        /// </summary>
        /// <param name="decMsg">报文数据</param>
        /// <returns></returns>
        public static DynamicXElementWrapper GetPdfFileInfo(dynamic decMsg)
        {
            // Builds the list that IsHasPdf and the list and name helpers below all read. This is
            // where those helpers get the PDF rule (EdocCode starting with "0") and the two name
            // forms.
            DynamicXElementWrapper dyPdfInfos = XElementHelper.NewDE("pdfinfos");
            // The data layer is resolved on each call and supplies the EDOC_TYPE code table used
            // to fill EdocName.
            dynamic dataLayer = ServiceLocator.Current.GetInstance<DynamicObject>("DataLayer");
            dynamic all = decMsg.EdocRealation?.All();
            if (all != null)
            {
                foreach (var item in all)
                {
                    string edocCode = (string)item.EdocCode;
                    if (edocCode.StartsWith("0"))
                    {
                        // fileName comes from EdocOwnerName, which PreProcess sets to the serial.
                        // An entry with no EdocOwnerName gets the bare name ".pdf".
                        string ownerName = item.EdocOwnerName ?? string.Empty;
                        string fileName = ownerName.EndsWith(".pdf") ? ownerName : string.Format("{0}.pdf", ownerName);
                        string datetime = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                        string edocName = dataLayer.CodeTable.GetMemeberValueByKey("EDOC_TYPE", "edocTypeCd", edocCode, "edocTypeNm");
                        // CopFileName keeps the EdocCopId as given, without ".pdf" added; the
                        // check methods add the extension themselves when it is missing.
                        string copFileName = item.EdocCopId ?? string.Empty;

                        dynamic pdfInfo = dyPdfInfos.AddChild("pdfinfo");
                        pdfInfo.fileName = fileName;
                        pdfInfo.datetime = datetime;
                        pdfInfo.EdocCode = edocCode;
                        pdfInfo.EdocName = edocName;
                        pdfInfo.CopFileName = copFileName;
                    }
                }
            }
            return dyPdfInfos;
        }

        /// <summary>
        /// 是否包含单证
        /// </summary>
        /// <param name="decMsg">报文</param>
        /// <returns></returns>
        public static bool IsHasPdf(dynamic decMsg)
        {
            bool flag = false;
            // True when at least one entry has an EdocCode starting with "0". The full pdfinfo
            // list, including its code-table lookups, is built just to count the entries.
            dynamic all = EdocRealation.GetPdfFileInfo(decMsg)?.pdfinfo?.All();
            if (all != null && all.Count > 0)
            {
                flag = true;
            }
            return flag;
        }
        /// <summary>
        /// 获取pdf文件列表
        /// </summary>
        /// <param name="decMsg">报文数据</param>
        /// <returns></returns>
        public static List<PdfFileInfo> GetPdfFileInfoList(dynamic decMsg) {
            // Maps each pdfinfo to a PdfFileInfo, keeping the serial-based fileName and the
            // code-table name and dropping CopFileName. The PdfFileInfo type matches
            // PdfFileAddSign's fileInfos parameter.
            List<PdfFileInfo> retList = new List<PdfFileInfo>();
            dynamic all = EdocRealation.GetPdfFileInfo(decMsg)?.pdfinfo?.All();
            foreach (var item in all)
            {
                PdfFileInfo info = new PdfFileInfo()
                {
                    fileName = item.fileName,
                    datetiem = item.datetime,
                    Edoc_code = item.EdocCode,
                    Edoc_Name = item.EdocName
                };
                retList.Add(info);
            }
            return retList;
        }
        /// <summary>
        /// 获取pdf文件名称列表
        /// </summary>
        /// <param name="decMsg">报文数据</param>
        /// <returns></returns>
        public static List<string> GetPdfFileNameUpdate(dynamic decMsg)
        {
            // Returns the names built from EdocOwnerName, which are the target names PreProcess
            // passes to FileHelper.ReName.
            List<string> lstUpdate = new List<string>();
            ((List<PdfFileInfo>)EdocRealation.GetPdfFileInfoList(decMsg)).ForEach((item) => { lstUpdate.Add(item.fileName); });
            return lstUpdate;
        }
        /// <summary>
        /// 获取单证的企业文件名列表
        /// </summary>
        /// <param name="decMsg"></param>
        /// <returns></returns>
        public static List<string> GetPdfFileNameCop(dynamic decMsg)
        {
            // Returns the EdocCopId names, which are the source names PreProcess passes to
            // FileHelper.ReName. The existence, size and compliance checks all look files up by
            // these names.
            List<string> lstUpdate = new List<string>();
            dynamic all = EdocRealation.GetPdfFileInfo(decMsg)?.pdfinfo?.All();
            foreach (var item in all)
            {
                lstUpdate.Add((string)item.CopFileName);
            }
            return lstUpdate;
        }
        /// <summary>
        /// PDF文件校验
        /// PDF文件存在性、文件大小、合规性、页大小、空白页与分辨率
        /// </summary>
        public static XElement PdfFileCheck(this FormContext context, dynamic decMsg, string assono, int fileMaxSize = 4)
        {
            // Each stage runs only if the stage before it passed, and a failing stage returns with
            // its own fail code, so each call reports one kind of problem at most.
            XElement retData = null;
            string resMsg = string.Empty;
            string endMsg = "检查通过";
            System.Text.StringBuilder sbMsg = new StringBuilder();
            FailMessageModel failMessagemodel = new FailMessageModel();

            try
            {
                JObject jsonResult = null;
                #region 文件存在性
                // Existence is checked first because the size check reads FileInfo.Length, which
                // throws for a file that does not exist.
                if (!EdocRealation.PdfFileIsExist(context, ref sbMsg, decMsg))
                {
                    resMsg = sbMsg.ToString();
                    retData = failMessagemodel.ErrRespons(0.ToString(), FailCodeEnum.PdfFileNotExist.ToString(), resMsg, string.Empty);
                    return retData;
                }
                #endregion

                #region 文件大小
                // The existence stage passes only when the shared builder holds no text. Later
                // stages append to that same builder, so their messages are not mixed with earlier
                // ones.
                if (!EdocRealation.PdfSizeCheck(context, ref sbMsg, decMsg, fileMaxSize))
                {
                    resMsg = sbMsg.ToString();
                    retData = failMessagemodel.ErrRespons(0.ToString(), FailCodeEnum.PdfFileSizeOver.ToString(), resMsg, string.Empty);
                    return retData;
                }
                #endregion

                #region 合规性和页大小校验
                // The card service reply is kept in jsonResult because the blank-page and
                // resolution stage reads its Data node. These two stages therefore cannot swap
                // places.
                if (!EdocRealation.PdfPageSizeAndComplianceCheck(context, ref sbMsg, decMsg, assono, out jsonResult))
                {
                    resMsg = sbMsg.ToString();
                    retData = failMessagemodel.ErrRespons(0.ToString(), FailCodeEnum.PdfFileCheck.ToString(), resMsg, string.Empty);
                    return retData;
                }
                #endregion

                #region 空白页 与 分辨率检查
                if (!EdocRealation.PdfBlankBookCheck(jsonResult, ref sbMsg))
                {
                    resMsg = sbMsg.ToString();
                    retData = failMessagemodel.ErrRespons(0.ToString(), FailCodeEnum.PdfFileBlankOrResolution.ToString(), resMsg, string.Empty);
                    return retData;
                }
                #endregion

                // Success uses flag "1" with the message in the fourth argument, while every
                // failure puts its message in the third.
                retData = failMessagemodel.ErrRespons(1.ToString(), string.Empty, string.Empty, endMsg);
            }
            catch (Exception e)
            {
                // An exception that escapes any stage is reported with the
                // ConnectInterfaceTimeOver code, using the inner exception's message when there is
                // one.
                endMsg = string.Format("pdf文件校验出现异常：{0}", e.InnerException == null ? e.Message : e.InnerException.Message);
                retData = failMessagemodel.ErrRespons(0.ToString(), FailCodeEnum.ConnectInterfaceTimeOver.ToString(), endMsg, string.Empty);
            }
            return retData;
        }

        /// <summary>
        /// PDF文件加签
        /// </summary>
        public static XElement PdfFileAddSign(this FormContext context, string assono, List<PdfFileInfo> fileInfos)
        {
            XElement retData = null;

            // Every card call in this method uses the same mode, including the clean-up in the
            // finally block.
            string operMode = "DEC";
            JObject jsonResult = null;
            string resMsg = "加签成功";

            System.Text.StringBuilder sbMsg = new StringBuilder();
            FailMessageModel failMessagemodel = new FailMessageModel();

            // The lock on the shared card service covers init, PIN check, signing and clean-up, so
            // the batch check in PdfPageSizeAndComplianceCheck cannot run between these steps.
            lock (iCardService)
            {
                try
                {
                    #region 加签环境
                    jsonResult = iCardService.SpcInitEnv(operMode);
                    if (!jsonResult.Value<bool>("Result"))
                    {
                        resMsg = jsonResult["Error"].ToString();
                        retData = failMessagemodel.ErrRespons(0.ToString(), FailCodeEnum.PdfFileSignEnvError.ToString(), resMsg, string.Empty);
                        return retData;
                    }
                    #endregion

                    #region 校验卡pin
                    // A missing PIN returns before VerifyPIN is called, but the finally block
                    // still clears the environment set up by init.
                    if (context.CardPin == null)
                    {
                        resMsg = "卡密码不能为空，请用卡介质登陆！";
                        retData = failMessagemodel.ErrRespons(0.ToString(), FailCodeEnum.CardPinError.ToString(), resMsg, string.Empty);
                        return retData;
                    }
                    jsonResult = iCardService.VerifyPIN(operMode, context.CardPin);
                    if (!jsonResult.Value<bool>("Result"))
                    {
                        resMsg = jsonResult["Error"].ToString();
                        retData = failMessagemodel.ErrRespons(0.ToString(), FailCodeEnum.CardPinError.ToString(), resMsg, string.Empty);
                        return retData;
                    }
                    #endregion
                    #region 加签文件
                    // Signs the files in context.TempPath named by fileInfos, so the names there
                    // must match files on disk.
                    jsonResult = iCardService.LocalPdfBatchAddSign(operMode, assono, context.TempPath, fileInfos);
                    if (!jsonResult.Value<bool>("Result"))
                    {
                        resMsg = jsonResult["Error"].ToString();
                        retData = failMessagemodel.ErrRespons(0.ToString(), FailCodeEnum.PdfFileSign.ToString(), resMsg, string.Empty);
                        return retData;
                    }
                    retData = failMessagemodel.ErrRespons(1.ToString(), string.Empty, string.Empty, resMsg);
                    #endregion
                }
                catch (Exception e)
                {
                    resMsg = string.Format("pdf文件加签出现异常：{0}", e.InnerException == null ? e.Message : e.InnerException.Message);
                    retData = failMessagemodel.ErrRespons(0.ToString(), FailCodeEnum.PdfFileSignError.ToString(), resMsg, string.Empty);
                }

                #region 清理环境
                finally
                {
                    // Clean-up runs on every path, including after a failed init. A clean-up
                    // failure replaces the result only on the paths that reach the final return,
                    // success and the catch. The early returns above have already fixed their
                    // return value, so the caller gets their own error.
                    jsonResult = iCardService.SpcClearEnv(operMode);
                    if (!jsonResult.Value<bool>("Result"))
                    {
                        resMsg = jsonResult["Error"].ToString();
                        sbMsg.AppendLine(resMsg);
                        retData = failMessagemodel.ErrRespons(0.ToString(), FailCodeEnum.PdfFileSignClearError.ToString(), resMsg, string.Empty);//清理环境出错
                    }
                }
                #endregion
            }
            return retData;
        }
        /// <summary>
        /// PDF文件上传
        /// </summary>
        public static XElement PdfFileUpdate(this FormContext context, string assono, List<string> lstNames)
        {
            XElement retData = null;

            string operMode = "DEC";
            JObject jsonResult = null;
            string resMsg = "上传成功";

            System.Text.StringBuilder sbMsg = new StringBuilder();
            FailMessageModel failMessagemodel = new FailMessageModel();

            //读取统一服务器地址
            dynamic dyn = ServiceLocator.Current.GetInstance<DynamicObject>("DataLayer");
            // These data-layer reads run outside the try. A failure here, for example a null
            // ServerAdress passed to Path.Combine, reaches the caller instead of becoming a
            // PdfFileUpdateError response.
            string cookies = dyn.Cookies;
            string userPin = dyn.UserPin ?? context.CardPin;
            string serverAdress = Path.Combine(dyn.ServerAdress, "fileserver/DdocSrv");

            string replaceExistFile = "Y";//允许覆盖文件：Y-允许覆盖文件，N-不允许
            try
            {
                // The batch upload takes lstNames relative to context.TempPath. It reports back
                // through a Result flag and Error text, the same way the card service calls do.
                jsonResult = FileUpload.FileUpload.BatchUpload(operMode, assono, replaceExistFile, context.TempPath, lstNames);
                if (!jsonResult.Value<bool>("Result"))
                {
                    resMsg = jsonResult["Error"].ToString();
                    retData = failMessagemodel.ErrRespons(0.ToString(), FailCodeEnum.PdfFileUpdate.ToString(), resMsg, string.Empty);
                    return retData;
                }
                retData = failMessagemodel.ErrRespons(1.ToString(), string.Empty, string.Empty, resMsg);
            }
            catch (Exception e)
            {
                // Exceptions are reported with PdfFileUpdateError, which is kept apart from the
                // PdfFileUpdate code used when the upload itself returns Result false.
                resMsg = string.Format("pdf文件上传出现异常：{0}", e.InnerException == null ? e.Message : e.InnerException.Message);
                retData = failMessagemodel.ErrRespons(0.ToString(), FailCodeEnum.PdfFileUpdateError.ToString(), resMsg, string.Empty);
            }
            return retData;
        }
        /// <summary>
        /// 单证存在校验
        /// </summary>
        public static bool PdfFileIsExist(this FormContext context, ref StringBuilder sbMsg, dynamic decMsg)
        {
            string tmpMsg = string.Empty;
            try
            {
                // Every name is checked before returning, so all missing files are listed, one per
                // line, not only the first.
                foreach (string fileInfo in EdocRealation.GetPdfFileNameCop(decMsg))
                {
                    string fPath = Path.Combine(context.TempPath, fileInfo);
                    // ".pdf" is added only when the name has no extension at all. This differs
                    // from PreProcess, which adds it unless the name ends with ".pdf", so
                    // "scan1.PDF" or "a.b" are checked here as they stand.
                    if (string.IsNullOrEmpty(Path.GetExtension(fileInfo)))
                    {
                        fPath = Path.Combine(context.TempPath, fileInfo + ".pdf");
                    }
                    FileInfo fi = new FileInfo(fPath);
                    if (!fi.Exists)
                    {
                        tmpMsg = string.Format("文件[{0}]不存在", fi.Name);
                        sbMsg.AppendLine(tmpMsg);
                    }
                }
            }
            catch (Exception e)
            {
                tmpMsg = string.Format("pdf文件存在校验出现异常：{0}", e.InnerException == null ? e.Message : e.InnerException.Message);
                sbMsg.AppendLine(tmpMsg);
            }
            // The result depends on the whole builder, so any text already in sbMsg on entry makes
            // this return false even when every file exists.
            return string.IsNullOrWhiteSpace(sbMsg.ToString());
        }

        /// <summary>
        /// 单证大小校验
        /// </summary>
        public static bool PdfSizeCheck(this FormContext context, ref StringBuilder sbMsg, dynamic decMsg, int fileMaxSize = 4)
        {
            string tmpMsg = string.Empty;
            try
            {
                // An exception, such as FileInfo.Length on a file that does not exist, stops the
                // loop and is added as one message, so files after it are not measured.
                foreach (var fileInfo in EdocRealation.GetPdfFileNameCop(decMsg))
                {
                    string fPath = Path.Combine(context.TempPath, fileInfo);
                    if (string.IsNullOrEmpty(Path.GetExtension(fileInfo)))
                    {
                        fPath = Path.Combine(context.TempPath, fileInfo + ".pdf");
                    }
                    FileInfo fi = new FileInfo(fPath);
                    // Bytes are converted to megabytes by dividing by 1024 twice, and only a size
                    // strictly over the limit fails. With the default 4, a file of 5,000,000 bytes
                    // (about 4.77) fails, while exactly 4,194,304 bytes (4.0) passes.
                    if (double.Parse(fi.Length.ToString()) / 1024 / 1024 > fileMaxSize)
                    {
                        tmpMsg = string.Format("文件[{0}]超过{1}M,文件太大无法上传", fi.Name, fileMaxSize);
                        sbMsg.AppendLine(tmpMsg);
                    }
                }
            }
            catch (Exception e)
            {
                tmpMsg = string.Format("pdf文件大小校验出现异常：{0}", e.InnerException == null ? e.Message : e.InnerException.Message);
                sbMsg.AppendLine(tmpMsg);
            }
            return string.IsNullOrWhiteSpace(sbMsg.ToString());
        }

        /// <summary>
        /// 单证合规性和页大小校验
        /// </summary>
        public static bool PdfPageSizeAndComplianceCheck(this FormContext context, ref StringBuilder sbMsg, dynamic decMsg, string assono, out JObject jsonResult)
        {
            bool flag = false;
            string tmpMsg = string.Empty;
            string operMode = "DEC";
            jsonResult = null;
            try
            {
                // Held around the batch check so it does not overlap PdfFileAddSign's card
                // session. Returning inside the lock releases it.
                lock (iCardService)
                {
                    // Passes the EdocCopId names. The reply goes out through jsonResult even when
                    // Result is false, but only a true Result lets PdfFileCheck go on to use it.
                    jsonResult = iCardService.LocalPdfBatchCheck(operMode, assono, context.TempPath, EdocRealation.GetPdfFileNameCop(decMsg));
                    if (!jsonResult.Value<bool>("Result"))
                    {
                        tmpMsg = jsonResult["Error"].ToString();
                        sbMsg.AppendLine(tmpMsg);
                        return flag;
                    }
                    flag = true;
                }
            }
            catch (Exception e)
            {
                tmpMsg = string.Format("pdf文件每页大小及合规性校验出现异常：{0}", e.InnerException == null ? e.Message : e.InnerException.Message);
                sbMsg.AppendLine(tmpMsg);
                return flag;
            }
            return flag;
        }

        /// <summary>
        /// 空白页 与 分辨率检查方法
        /// </summary>
        /// <param name="jsonResult"></param>
        /// <param name="sbMsg"></param>
        /// <returns></returns>
        private static bool PdfBlankBookCheck(JObject jsonResult, ref StringBuilder sbMsg)
        {
            bool flag = false;
            try
            {
                // Expects Data to be an array of elements, each with a filesInfo array of objects
                // holding fileName and pdfInfo. pdfInfo must parse to an object with
                // comma-separated blankpage and resolution strings.
                if (jsonResult == null || jsonResult["Data"] == null || jsonResult["Data"].Count() == 0 || jsonResult["Data"]?.Count() == 0)
                {
                    sbMsg.Append("Data节点无数据，无法校验文件空白页和分辨率！");
                    return flag;
                }

                // Messages start with a newline so each problem sits on its own line once the
                // heading is inserted at the front.
                foreach (var ts in JArray.Parse(jsonResult["Data"].ToString()))
                {
                    if (string.IsNullOrWhiteSpace(ts.ToString()))
                    {
                        sbMsg.Append("\nData节点有空元素，无法校验文件空白页和分辨率！");
                        continue;
                    }

                    // A missing filesInfo or pdfInfo node, or a pdfInfo that is not valid JSON,
                    // throws here and is caught below, so the check fails with the exception text.
                    foreach (var file in JArray.Parse(ts["filesInfo"].ToString()))
                    {
                        var fileName = file["fileName"].ToString();
                        var data = JObject.Parse(file["pdfInfo"].ToString());
                        var blankpage = data["blankpage"];
                        var resolution = data["resolution"];
                        if (blankpage == null || resolution == null)
                        {
                            sbMsg.Append($"\n文件'{fileName}'的空白页分析串与分辨率分析串为空，无法解析文件！");
                            continue;
                        }
                        // A "0" at a position marks that page. For example, blankpage "1,0,1,0"
                        // gives "2、4", which is reported as pages 2 and 4.
                        var blankpage1 = GetArrayIndexString(blankpage.ToString().Split(','), "0");
                        var resolution1 = GetArrayIndexString(resolution.ToString().Split(','), "0");

                        if (!string.IsNullOrWhiteSpace(blankpage1))
                        {
                            sbMsg.Append($"\n文件'{fileName}'，第 {blankpage1} 页是空白页，无法上传！");
                        }

                        if (!string.IsNullOrWhiteSpace(resolution1))
                        {
                            sbMsg.Append($"\n文件'{fileName}'，第 {resolution1} 页分辨率不能识别，无法上传！");
                        }
                    }
                    // The result is decided after each Data element, so checking stops at the
                    // first element that added any message, and later elements are not examined.
                    if (!string.IsNullOrWhiteSpace(sbMsg.ToString()))
                    {
                        string tmpMsg = "按照海关2013年29号公告，下列电子文件不符合要求：";
                        sbMsg.Insert(0, tmpMsg);
                        return flag;
                    }
                }
                flag = true;
            }
            catch (Exception e)
            {
                string tmpMsg = string.Format("pdf文件空白页与分辨率校验出现异常：{0}", e.InnerException == null ? e.Message : e.InnerException.Message);
                sbMsg.Append(tmpMsg);
                return flag;
            }
            return flag;
        }
        /// <summary>
        /// 拼接值出现的下标
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string GetArrayIndexString(string[] arr, string value)
        {
            // Positions are reported 1-based and compared exactly, so " 0" with a space or "00"
            // does not match. No match gives an empty string, which the caller treats as no
            // problem for that file.
            List<string> lstStr = new List<string>();
            for (int i = 0; i < arr.Length; i++)
            {
                if (value.Equals(arr[i]))
                {
                    lstStr.Add((i + 1).ToString());
                }
            }

            return string.Join("、", lstStr.ToArray());
        }
    }
}
