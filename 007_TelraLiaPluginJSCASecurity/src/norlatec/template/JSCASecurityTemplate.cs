/*
 * Adds to the partial JSCASecurityTemplate a helper that turns a JSCA error code into a failed
 * ResultType. The entry holds a message plus the last Win32 error, and is logged under the calling
 * method.
 */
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
    public static partial class JSCASecurityTemplate
    {
        /// <summary>
        /// Knows only three codes, so any other code, such as Err70105, yields just the system
        /// error text. Logging uses the srcMethod passed in, so the entry names the original caller
        /// rather than this helper.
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
