using System;
using System.Collections.Generic;
using TelraLia.Pub.BaseComponent.component;
using TelraLia.Pub.Utils.entity;
using TelraLia.Pub.Utils.helper;
using TelraLia.Pub.Utils.util;
using TelraLia.Pub.Utils.Win32;
using TelraLia.Plugin.Pub.Base.template;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using TelraLia.Plugin.JSCA.Security.norlatec.error;


namespace TelraLia.Plugin.JSCA.Security.norlatec.template
{
    public static class JSCASecurityTemplate
    {
        /// <summary>
        /// Opens the key, runs callback, and always closes the key in finally, even when opening it
        /// failed.
        /// </summary>
        public static ResultType AutoInitCardInvoike(LoggerHelper logger, Dictionary<String, Object> args, TemplateCallBack callback, params String[] paramNames)
        {
            StackTrace st = new StackTrace(true);
            // Frame 1 is the method that called this template; it is used so the log entries are
            // attributed to that caller.
            MethodBase srcMethod = st.GetFrame(1).GetMethod();
            //输出调试信息
            if (args.ContainsKey("fileContent") && !String.IsNullOrEmpty((String)args["fileContent"]))
            {
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "输入参数:args=" + "消息太大,暂不输出...");
            }
            else
            {
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "输入参数:args=" + JSON.encode(args));
            }

            ResultType resultType = new ResultType();
            try
            {
                //参数检查
                if (!BaseTemplate.CheckArgs(ref resultType, args, paramNames))
                {
                    logger.WriteDebugLog(srcMethod, "参数检查失败,试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }

                //开卡
                bool bl = JSCASecurtiyAPI._jsInitEnv();
                if (!bl)
                {
                    return createErrResultType(srcMethod, logger, JSCAError.Err70101);
                }
                logger.WriteDebugLog(srcMethod, "江苏CA开卡完成");

                //主业务
                resultType = callback(ref resultType);
                logger.WriteDebugLog(srcMethod, "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return resultType;
            }
            catch (Exception ex)
            {
                resultType.Result = false;
                resultType.addError("发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);

                logger.WriteErrLog(srcMethod, "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), ex);
                return resultType;
            }
            finally
            {
                //关卡
                JSCASecurtiyAPI._jsClearEnv();
                logger.WriteDebugLog(srcMethod, "关卡完成");
            }

        }

        /// <summary>
        /// Opens the key and checks the PIN only when passwd is non-empty. Otherwise callback runs
        /// on whatever handles are already open, and the key is also closed only in the passwd
        /// case.
        /// </summary>
        public static ResultType AutoVerifyPasswdInvoike(LoggerHelper logger, Dictionary<String, Object> args, TemplateCallBack callback, params String[] paramNames)
        {
            StackTrace st = new StackTrace(true);
            MethodBase srcMethod = st.GetFrame(1).GetMethod();
            //输出调试信息
            if (args.ContainsKey("fileContent") && !String.IsNullOrEmpty((String)args["fileContent"]))
            {
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "输入参数:args=" + "消息太大,暂不输出...");
            }
            else
            {
                String argsStr = JSON.encode(args);
                if(args.ContainsKey("passwd")){
                    String passwd = Convert.ToString(args["passwd"]);
					String flag = "passwd:\"" + passwd;
					int idx = argsStr.IndexOf(flag);
                    if (idx >= 0)
                    {
				        // idx + 8 skips the 8-character passwd:" prefix, so just the password
				        // value is cut out of the logged JSON.
				        argsStr = argsStr.Substring(0, idx + 8) + argsStr.Substring(idx + 8 + passwd.Length);
                    }
                    else
                    {
                        Dictionary<String, Object> logArgs = new Dictionary<String, Object>(args);
                        logArgs["passwd"] = "";
                        argsStr = JSON.encode(logArgs);
                    }
				}
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "输入参数:args=" + argsStr);
            }

            ResultType resultType = new ResultType();
            try
            {
                //参数检查
                if (paramNames != null && paramNames.Length > 0)
                {
                    if (!BaseTemplate.CheckArgs(ref resultType, args, paramNames))
                    {
                        logger.WriteDebugLog(srcMethod, "参数检查失败,试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                }

                //验证口令只有在传递口令不为空时执行,否则什么也不做
                if (args.ContainsKey("passwd")
                    && !String.IsNullOrEmpty(Convert.ToString(args["passwd"])))
                {
                    //开卡
                    if (!JSCASecurtiyAPI._jsInitEnv())
                    {
                        return createErrResultType(srcMethod, logger, JSCAError.Err70101);
                    }
                    logger.WriteDebugLog(srcMethod, "江苏CA开卡完成.");

                    // 获取口令
                    String passwd = Convert.ToString(args["passwd"]);
                    // 验证口令
                    System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
                    if (!Crypt32.CryptSetProvParam(JSCASecurtiyAPI.hCryptProv, Crypt32.PP_SIGNATURE_PIN, asciiEncoding.GetBytes(passwd), 0))
                    {
                        return createErrResultType(srcMethod, logger, JSCAError.Err70102);
                    }
                    logger.WriteDebugLog(srcMethod, "江苏CA验证密码完成.");
                }
                else
                {
                    logger.WriteDebugLog(srcMethod, "未传递密码,不执行开卡和验证密码.");
                }


                //主业务
                resultType = callback(ref resultType);
                String retStr = JsonConvert.SerializeObject(resultType, Formatting.Indented);
                // The result is not logged when its JSON is longer than 8192 characters, which
                // keeps large signature payloads out of the log.
                logger.WriteDebugLog(srcMethod, "试图返回:resultType=" + (retStr.Length > 8192 ? "返回信息太大,暂不予输出." : retStr));
                return resultType;
            }
            catch (Exception ex)
            {
                resultType.Result = false;
                resultType.addError("发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);

                logger.WriteErrLog(srcMethod, "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), ex);
                return resultType;
            }
            finally
            {
                if (args.ContainsKey("passwd") && !String.IsNullOrEmpty((String)args["passwd"]))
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

        /// <summary>
        /// Has no case for Err70105 or Err70107; those codes get only the system error code as
        /// their message.
        /// </summary>
        private static ResultType createErrResultType(MethodBase srcMethod, LoggerHelper logger, String errCode)
        {
            String msg = String.Empty;
            switch (errCode)
            {
                case JSCAError.Err70101:
                    msg = "开卡失败";
                    break;
                case JSCAError.Err70102:
                    msg = "验证口令失败";
                    break;
                case JSCAError.Err70103:
                    msg = "签名失败";
                    break;
                default:
                    msg = "";
                    break;
            }
            msg = msg + "系统错误码:" + String.Format("0x{0:x}", Marshal.GetLastWin32Error());

            ResultType resultType = new ResultType();
            resultType.Result = false;
            resultType.addError(msg);
            resultType.addError(errCode);
            logger.WriteInfoLog(srcMethod, "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
            return resultType;
        }
    }
}
