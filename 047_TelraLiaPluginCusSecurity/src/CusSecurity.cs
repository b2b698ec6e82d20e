using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using TelraLia.Plugin.Cus.Security.template;
using TelraLia.Pub.Utils.entity;
using TelraLia.Pub.Utils.helper;

namespace TelraLia.Plugin.Cus.Security
{
    /// <summary>
    /// 海关卡安全插件(HandlerSetting 键 "security_"): 用海关卡(SPSecureAPI)签名, 并供其他插件生成卡的错误结果.
    /// </summary>
    public partial class CusSecurity
    {
        /// <summary>
        /// One logger is shared by every part of the CusSecurity partial class.
        /// </summary>
        private static LoggerHelper logger = new LoggerHelper("CusSecurityPlugin");

        /// <summary>
        /// 用海关卡对 inData(UTF-8) 做摘要并签名, 返回Base64(PEM去头尾)的签名.
        /// 参数: inData 必填; passwd 可选, 传了则开卡并验证口令.
        /// </summary>
        public static ResultType SpcSignDataAsPEM(Dictionary<string, object> args)
        {
            // This matches Sign(..., true): the signature of the UTF-8 text, returned as Base64.
            return CusSecurityTemplate.AutoVerifyPasswdInvoike(logger, args, (ref ResultType resultType) =>
            {
                byte[] sign;
                uint errCode = WSSPSecureAPI.SpcSignData(Encoding.UTF8.GetBytes(Convert.ToString(args["inData"])), out sign);
                if (errCode != 0)
                {
                    return createErrResultType(errCode);
                }
                resultType.Result = true;
                resultType.addData(Convert.ToBase64String(sign));
                return resultType;
            }, "$_inData");
        }

        /// <summary>
        /// 生成卡错误的返回对象: Error 为 [错误消息, "Err:Custom"+错误码].
        /// </summary>
        public static ResultType createErrResultType(uint errCode)
        {
            ResultType resultType = new ResultType();
            resultType.Result = false;
            resultType.addError(WSSPSecureAPI.SpcGetErrMsg(errCode));
            // For example native code 123 gives "Err:Custom123". A native code equal to a defined
            // number, such as 40000, gives the same string as CustomErrors.Err40000.
            resultType.addError("Err:Custom" + errCode);
            // Every card error is logged at info level, message included.
            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
            return resultType;
        }
    }
}
