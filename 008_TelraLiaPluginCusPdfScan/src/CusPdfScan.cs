/*
 * Offers three entry points that each take an argument dictionary and return a ResultType.
 * PdfScanScanInitialize only probes the native scan driver through ScanPdfAPI.ScanInitialize and
 * reports the raw code. PdfScan probes the driver again and, inside a CusSecurityTemplate
 * callback, reads and hex-encodes the signing certificate. It picks a target directory and file
 * name, calls ScanPdfAPI.FileScan, and puts the returned PDF path in Data. PdfScanAsPEM runs
 * PdfScan and replaces that path with the file's bytes as a Base64 string.
 */
using System;
using TelraLia.Pub.Utils.entity;
using System.Collections.Generic;
using TelraLia.Plugin.Cus.Security.template;
using TelraLia.Plugin.Pub.Base.template;
using TelraLia.Plugin.Cus.Security;
using System.IO;
using System.Reflection;
using TelraLia.Pub.BaseComponent.component;

namespace TelraLia.Plugin.Cus.PdfScan
{
    public class CusPdfScan
    {
        /// <summary>
        /// 日志记录器
        /// </summary>
        private static TelraLia.Pub.Utils.helper.LoggerHelper logger = new TelraLia.Pub.Utils.helper.LoggerHelper("CusPdfScanPlugin");

        public static TelraLia.Pub.Utils.entity.ResultType PdfScanScanInitialize(System.Collections.Generic.Dictionary<string, object> args)
        {
            logger.WriteDebugLog(System.Reflection.MethodBase.GetCurrentMethod(), "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(args));

            ResultType resultType = new ResultType();
            try
            {
                int res = ScanPdfAPI.ScanInitialize();
                // Codes 0 and 2 are both accepted as success, and the raw code goes into Data so
                // the caller can still tell them apart. Any other code is added to the errors
                // ahead of Err60200.
                if (res == 0 || res == 2)
                {
                    resultType.Result = true;
                    resultType.addData(res);
                }
                else
                {
                    resultType.Result = false;
                    resultType.addError(res);
                    resultType.addError(BaseCompErrors.Err60200);
                }
                logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + Newtonsoft.Json.JsonConvert.SerializeObject(resultType, Newtonsoft.Json.Formatting.Indented));
                return resultType;
            }
            catch (System.Exception exp)
            {
                // The probe and the result serialization both sit inside the try. Exceptions from
                // either become a generic message plus Err60000, and the exception itself goes
                // only to the log.
                resultType.Result = false;
                resultType.addError("Cus:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + Newtonsoft.Json.JsonConvert.SerializeObject(resultType, Newtonsoft.Json.Formatting.Indented), exp);
                return resultType;
            }
        }


        /// <summary>
        /// 用第三方扫描控件,扫电子回执,PDF文件转成Base64带出
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static TelraLia.Pub.Utils.entity.ResultType PdfScanAsPEM(System.Collections.Generic.Dictionary<string, object> args)
        {
            logger.WriteDebugLog(System.Reflection.MethodBase.GetCurrentMethod(), "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(args));

            // PdfScan is called before the try, so an exception escaping it is not turned into
            // Err60000 here.
            ResultType resultType = PdfScan(args);
            try
            {
                if (!resultType.Result)
                {
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + Newtonsoft.Json.JsonConvert.SerializeObject(resultType, Newtonsoft.Json.Formatting.Indented));
                    return resultType;
                }
                // On success PdfScan's callback has put the scanned PDF path in Data, and index 0
                // is taken as that path. Data is cleared before the read, so the path is replaced
                // by the content, and a failed read leaves Data empty.
                string pdfPath = Convert.ToString(resultType.Data[0]);
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "试图读取文件:" + pdfPath);
                resultType.Data.Clear();
                string base64Str = string.Empty;
                try
                {
                    // The whole file is loaded into memory. Base64 grows it by four thirds, so a
                    // 300,000 byte PDF becomes a 400,000 character string.
                    base64Str = Convert.ToBase64String(File.ReadAllBytes(pdfPath));
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "文件到Base64成功.");
                    resultType.addData(base64Str);
                }
                catch (Exception exp)
                {
                    // A missing or unreadable file is reported as Err30100 with the exception
                    // message, not as an internal error.
                    logger.WriteErrLog(MethodBase.GetCurrentMethod(), "错误:args=" + exp.Message, exp);
                    resultType.Result = false;
                    resultType.addError("错误:" + exp.Message);
                    resultType.addError(BaseCompErrors.Err30100);
                }
                logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "执行完成,日志过大,不予显示. resultType.Result=" + resultType.Result);
                return resultType;
            }
            catch (System.Exception exp)
            {
                resultType.Result = false;
                resultType.addError("Cus:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + Newtonsoft.Json.JsonConvert.SerializeObject(resultType, Newtonsoft.Json.Formatting.Indented), exp);
                return resultType;
            }
        }


        ///<summary>
        /// 用第三方扫描控件,扫电子回执
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static TelraLia.Pub.Utils.entity.ResultType PdfScan(System.Collections.Generic.Dictionary<string, object> args)
        {
            // The driver is probed on every call, independently of PdfScanScanInitialize. Only 0
            // and 2 enter the security template; any other code returns Err60200 straight away.
            int res = ScanPdfAPI.ScanInitialize();
            switch (res)
            {
                case 0:
                case 2:
                    // The scan runs as a callback handed to AutoVerifyPasswdInvoike together with
                    // the logger, the args and the name list at the end of the call. The callback
                    // fills the ResultType it receives by reference and returns it.
                    return CusSecurityTemplate.AutoVerifyPasswdInvoike(logger, args, (ref TelraLia.Pub.Utils.entity.ResultType resultType) =>
                    {
                        //请求加签
                        string fileFullPath = args.ContainsKey("fileFullPath") ? System.Convert.ToString(args["fileFullPath"]) : string.Empty;

                        string cardID = "0";
                        uint wssp_Result;
                        if (string.IsNullOrEmpty(fileFullPath))
                        {
                            wssp_Result = WSSPSecureAPI.SpcGetCardID(out cardID);
                            if (wssp_Result != 0)
                            {
                                return CusSecurity.createErrResultType(wssp_Result);
                            }
                            logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "获取卡ID执行完成");
                        }

                        byte[] bSignCert;
                        wssp_Result = WSSPSecureAPI.SpcGetSignCert(out bSignCert);
                        if (wssp_Result != 0)
                        {
                            return CusSecurity.createErrResultType(wssp_Result);
                        }
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "获取证书执行完成");

                        string Cert = string.Empty;
                        if (bSignCert != null)
                        {
                            // Each certificate byte becomes two uppercase hex digits, so bytes
                            // 0x0A, 0xFF give "0AFF". A null or empty certificate leaves Cert
                            // empty and is rejected just below.
                            for (int i = 0; i < bSignCert.Length; i++)
                            {
                                Cert += bSignCert[i].ToString("X2");
                            }
                        }
                        if (string.IsNullOrEmpty(Cert))
                        {
                            resultType.Result = false;
                            resultType.addError("证书信息不能为空!");
                            resultType.addError(TelraLia.Plugin.Cus.Security.CustomErrors.Err40004);
                            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + Newtonsoft.Json.JsonConvert.SerializeObject(resultType, Newtonsoft.Json.Formatting.Indented));
                            return resultType;
                        }

                        // Edoc_code is read with the indexer, so a missing key throws instead of
                        // defaulting. Edoc_Name is optional, and FileScan overrides it for some
                        // codes.
                        string Edoc_code = System.Convert.ToString(args["Edoc_code"]);
                        string Edoc_Code_Name = args.ContainsKey("Edoc_Name") ? System.Convert.ToString(args["Edoc_Name"]) : string.Empty;
                        // The default directory is BaseDirectory + "Data\" + cardID + "\Scan\".
                        // FileScan creates it if it does not exist yet.
                        string filepath = string.IsNullOrEmpty(fileFullPath) ? AppDomain.CurrentDomain.BaseDirectory + @"Data\" + cardID + @"\Scan\" :  TelraLia.Pub.Utils.util.FileUtils.SplitDirAndFile(fileFullPath).Dir;
                        // The default name is "Scan_" followed by a 14-digit local timestamp and
                        // ".pdf".
                        string filename = string.IsNullOrEmpty(fileFullPath) ? "Scan_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf" : TelraLia.Pub.Utils.util.FileUtils.SplitDirAndFile(fileFullPath).FileName;
                        var errmsg = string.Empty;

                        var rtnpath = ScanPdfAPI.FileScan(filepath, filename, Edoc_code, Edoc_Code_Name, Cert, out errmsg);

                        if (string.IsNullOrEmpty(rtnpath))
                        {
                            resultType.Result = false;
                            resultType.addError(errmsg);
                            resultType.addError(TelraLia.Plugin.Cus.Security.CustomErrors.Err60010);
                            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + Newtonsoft.Json.JsonConvert.SerializeObject(resultType, Newtonsoft.Json.Formatting.Indented));
                            return resultType;
                        }
                        resultType.Result = true;
                        resultType.addData(rtnpath);
                        return resultType;
                    }, new string[] { "$_Edoc_code" });
                default:
                    // This failure result is built without entering the security template, so no
                    // device calls happen when the driver probe fails.
                    ResultType resultType1 = new ResultType();
                    resultType1.Result = false;
                    resultType1.addError("扫描驱动初始化检测失败,ScanInitialize()=" + res);
                    resultType1.addError(BaseCompErrors.Err60200);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + Newtonsoft.Json.JsonConvert.SerializeObject(resultType1, Newtonsoft.Json.Formatting.Indented));
                    return resultType1;
            }
        }
    }
}
