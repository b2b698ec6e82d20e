using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Newtonsoft.Json;
using TelraLia.Plugin.Pub.Base.template;
using TelraLia.Pub.BaseComponent.component;
using TelraLia.Pub.Utils.entity;
using TelraLia.Pub.Utils.helper;
using TelraLia.Pub.Utils.util;

namespace TelraLia.Plugin.Cus.Security.template
{
    /// <summary>
    /// Unlike BaseTemplate, this opens the card and verifies the PIN before the callback and closes
    /// it afterwards.
    /// </summary>
    public static class CusSecurityTemplate
    {
        /// <summary>
        /// 检查参数; 传了口令(passwd)时开卡并验证口令, 再执行回调, 最后关卡.
        /// 未传口令时不开卡, 回调使用已打开(如客户端已开卡并验证口令)的卡环境.
        /// </summary>
        public static ResultType AutoVerifyPasswdInvoike(LoggerHelper logger, Dictionary<string, object> args, TemplateCallBack callback, params string[] paramNames)
        {
            // Frame 1 is the calling plugin method, which is named in the log entries. args must
            // not be null, because these lines run before the try.
            StackTrace st = new StackTrace(true);
            MethodBase srcMethod = st.GetFrame(1).GetMethod();
            //输出调试信息,不输出口令
            if (args.ContainsKey("fileContent") && !string.IsNullOrEmpty(Convert.ToString(args["fileContent"])))
            {
                // When fileContent is non-empty, no argument is logged at all.
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "输入参数:args=消息太大,暂不输出...");
            }
            else
            {
                // Masking a copy leaves the caller's passwd unchanged.
                Dictionary<string, object> logArgs = new Dictionary<string, object>(args);
                if (logArgs.ContainsKey("passwd"))
                {
                    logArgs["passwd"] = "******";
                }
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "输入参数:args=" + JSON.encode(logArgs));
            }

            // An empty passwd is treated the same as an absent one: the card is not opened.
            string passwd = args.ContainsKey("passwd") ? Convert.ToString(args["passwd"]) : string.Empty;
            ResultType resultType = new ResultType();
            try
            {
                //参数检查
                if (!BaseTemplate.CheckArgs(ref resultType, args, paramNames))
                {
                    logger.WriteDebugLog(srcMethod, "参数检查失败,试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }

                //验证口令只有在传递口令不为空时执行
                if (!string.IsNullOrEmpty(passwd))
                {
                    //开卡
                    uint errCode = WSSPSecureAPI.SpcInitEnvEx();
                    if (errCode != 0)
                    {
                        // Returning here still runs finally, so the environment is cleared even
                        // though opening failed.
                        return CusSecurity.createErrResultType(errCode);
                    }
                    logger.WriteDebugLog(srcMethod, "海关卡开卡完成.");

                    //验证口令
                    errCode = WSSPSecureAPI.SpcVerifyPIN(passwd);
                    if (errCode != 0)
                    {
                        // After a wrong PIN, finally closes the card.
                        return CusSecurity.createErrResultType(errCode);
                    }
                    logger.WriteDebugLog(srcMethod, "海关卡验证口令完成.");
                }
                else
                {
                    logger.WriteDebugLog(srcMethod, "未传递口令,不执行开卡和验证口令.");
                }

                //主业务
                resultType = callback(ref resultType);
                string retStr = JsonConvert.SerializeObject(resultType, Formatting.Indented);
                logger.WriteDebugLog(srcMethod, "试图返回:resultType=" + (retStr.Length > 8192 ? "返回信息太大,暂不予输出." : retStr));
                return resultType;
            }
            catch (Exception ex)
            {
                // Unlike BaseTemplate, the returned message leaves out ex.Message; the details are
                // only in the log.
                resultType = new ResultType();
                resultType.Result = false;
                resultType.addError("发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(srcMethod, "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), ex);
                return resultType;
            }
            finally
            {
                // This runs on every exit with a passwd, including a failed argument check. That
                // closes a card even when this call never opened it.
                if (!string.IsNullOrEmpty(passwd))
                {
                    //关卡
                    WSSPSecureAPI.SpcClearEnv();
                    logger.WriteDebugLog(srcMethod, "关卡完成");
                }
            }
        }
    }
}
