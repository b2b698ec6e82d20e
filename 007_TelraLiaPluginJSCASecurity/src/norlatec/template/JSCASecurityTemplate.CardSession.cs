/*
 * Template wrappers that run a callback inside a card session. Each one logs the arguments, checks
 * required parameters, opens the session through JSCASecurtiyAPI._jsInitEnv, runs the callback and
 * logs the result, and may close the session with _jsClearEnv in finally. AutoInitCardInvoike
 * always opens and always closes. AutoVerifyPasswdInvoike opens and applies the PIN only when
 * "passwd" is non-empty, and closes only in that case, so without a password the callback uses a
 * session left open by an earlier call. Exceptions become a failed result carrying Err60000.
 */
using TelraLia.Pub.Utils.entity;
using TelraLia.Pub.Utils.helper;
using TelraLia.Pub.Utils.util;
using TelraLia.Plugin.JSCA.Security.norlatec.error;
using TelraLia.Plugin.Pub.Base.template;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using static TelraLia.Pub.Utils.Win32.Crypt32;

namespace TelraLia.Plugin.JSCA.Security.norlatec.template
{
    /// <summary>
    /// JSCA安全模块的Templete
    /// </summary>
    public static partial class JSCASecurityTemplate
    {
        public static ResultType AutoInitCardInvoike(LoggerHelper logger, Dictionary<string, object> args, TemplateCallBack callback, params string[] paramNames)
        {
            // The caller one frame up is used as the log source, so log entries name the API
            // method rather than this template.
            StackTrace trace = new StackTrace(true);
            MethodBase srcMethod = trace.GetFrame(1).GetMethod();
           
            // A non-empty fileContent suppresses argument logging, keeping large payloads out of
            // the log.
            if (args.ContainsKey("fileContent") && !String.IsNullOrEmpty((string)args["fileContent"]))
            {
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "输入参数:args=消息太大,暂不输出...");
            }
            else
            {
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), 
                "输入参数:args=" + JSON.encode(args));
            }
            ResultType resultType = new ResultType();
            try
            {
                // A failed check returns early, but finally still runs and closes any session
                // opened earlier by another call.
                if (!BaseTemplate.CheckArgs(ref resultType, args, paramNames))
                {
                    logger.WriteDebugLog(srcMethod, "参数检查失败,"
                        + "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Newtonsoft.Json.Formatting.Indented));
                    return resultType;
                }
                int type = 0;
                if (args.ContainsKey("type") && 
                  Convert.ToInt32(args["type"]) == 1)
                {
                    type = 1;
                }
                // Only "type" equal to 1 selects the second provider. A non-numeric value makes
                // Convert.ToInt32 throw, which the catch reports as Err60000.
                bool ret = JSCASecurtiyAPI._jsInitEnv(type);
                if (!ret)
                {
                    return createErrResultType(srcMethod, logger, JSCAError.Err70101);
                }

                logger.WriteDebugLog(srcMethod, "江苏CA开卡完成");

                // The callback receives the same ResultType, and its return value replaces it. The
                // session is open while the callback runs and is closed right after.
                resultType = callback(ref resultType);
                logger.WriteDebugLog(srcMethod, "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Newtonsoft.Json.Formatting.Indented));
                return resultType;

            }
            catch (Exception ex)
            {
                resultType.Result = false;
                resultType.addError("发生了内部错误.");
                resultType.addError(TelraLia.Pub.BaseComponent.component.BaseCompErrors.Err60000);

                logger.WriteErrLog(srcMethod,
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Newtonsoft.Json.Formatting.Indented),
                    ex);

                return resultType;
            }
            finally
            {
                //关卡
                JSCASecurtiyAPI._jsClearEnv();
                logger.WriteDebugLog(srcMethod, "关卡完成");

            }
        
        }

        public static ResultType AutoVerifyPasswdInvoike(LoggerHelper logger, Dictionary<string, object> args, TemplateCallBack callback, params string[] paramNames)
        {
            StackTrace trace = new StackTrace(true);
            MethodBase srcMethod = trace.GetFrame(1).GetMethod();

            if (args.ContainsKey("fileContent") && !String.IsNullOrEmpty((string)args["fileContent"]))
            {
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "输入参数:args=消息太大,暂不输出...");
            }
            else
            {
                string argsJsonString = JSON.encode(args);
                
                if (args.ContainsKey("passwd"))
                {
                    var logArgs = new Dictionary<string, object>(args);
                    logArgs["passwd"] = "******";
                    argsJsonString = JSON.encode(logArgs);
                }

                logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                "输入参数:args=" + argsJsonString);
            }

            ResultType resultType = new ResultType();
            try
            {
                // An empty or null paramNames skips argument checking entirely, unlike
                // AutoInitCardInvoike, which always calls CheckArgs.
                if (paramNames!=null&&paramNames.Length>0 &&  !BaseTemplate.CheckArgs(ref resultType, args, paramNames))
                {
                    logger.WriteDebugLog(srcMethod, "参数检查失败,"
                        + "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Newtonsoft.Json.Formatting.Indented));
                    return resultType;
                }
                
                // Convert.ToString is used here, so a non-string passwd is formatted rather than
                // cast. The same test is repeated in finally, so opening and closing stay paired.
                if (args.ContainsKey("passwd") && !String.IsNullOrEmpty(Convert.ToString(args["passwd"])))
                {
                    int type = 0;
                    if (args.ContainsKey("type") &&
                        Convert.ToInt32(args["type"]) == 1)
                    {
                        type = 1;
                    }

                    if (!JSCASecurtiyAPI._jsInitEnv(type))
                    {
                        return createErrResultType(srcMethod, logger, JSCAError.Err70101);
                    }
                    logger.WriteDebugLog(srcMethod , "江苏CA开卡完成.");

                    string passwd = Convert.ToString(args["passwd"]);
                    ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                    // PP_SIGNATURE_PIN takes a NUL-terminated string.
                    byte[] bytePasswd = asciiEncoding.GetBytes(passwd + "\0");
                    // A wrong PIN returns Err70102, and finally still closes the session because a
                    // passwd was given.
                    if (!CryptSetProvParam(JSCASecurtiyAPI.hCryptProv, PP_SIGNATURE_PIN, bytePasswd, 0))
                    {
                        return createErrResultType(srcMethod, logger, JSCAError.Err70102);
                    }
                    logger.WriteDebugLog(srcMethod, "江苏CA验证密码完成.");
                }
                else
                {
                    logger.WriteDebugLog(srcMethod, "未传递密码,不执行开卡和验证密码.");
                }


                resultType = callback(ref resultType);

                // 响应信息太大，打印日志暂时先隐藏
                string resultStr = JsonConvert.SerializeObject(resultType, Newtonsoft.Json.Formatting.Indented);
                // A serialized result longer than 8192 characters is replaced by a notice in the
                // log; the returned ResultType is unaffected.
                logger.WriteDebugLog(srcMethod, "试图返回:resultType=" + (resultStr.Length > 8192 ? "返回信息太大,暂不予输出." : resultStr));
                return resultType;

            }
            catch (Exception ex)
            {
                // Exceptions from the checks, the CryptoAPI calls or the callback end here, and
                // finally runs after this return value is chosen.
                resultType.Result = false;
                resultType.addError("发生了内部错误.");
                resultType.addError(TelraLia.Pub.BaseComponent.component.BaseCompErrors.Err60000);

                logger.WriteErrLog(srcMethod,
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Newtonsoft.Json.Formatting.Indented),
                    ex);

                return resultType;
            }
            finally
            {
                // Clears only when this call opened the session, so a session opened beforehand by
                // the caller stays open.
                if (args.ContainsKey("passwd") && !String.IsNullOrEmpty(Convert.ToString(args["passwd"])))
                {
                    //关卡
                    JSCASecurtiyAPI._jsClearEnv();
                    logger.WriteDebugLog(srcMethod, "关卡完成");
                }
                else
                {
                    logger.WriteDebugLog(srcMethod, "无需关卡.");
                }
            }
        }

    }
}
