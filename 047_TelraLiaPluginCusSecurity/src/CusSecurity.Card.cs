using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using TelraLia.Plugin.Cus.Security.template;
using TelraLia.Plugin.Pub.Base.template;
using TelraLia.Pub.Utils.entity;

namespace TelraLia.Plugin.Cus.Security
{
    /// <summary>
    /// 客户端卡服务(MITEVEX CardService)调用的海关卡方法. 签名/摘要的输入为UTF-8文本;
    /// 结果和以数据给出的摘要: 方法名带PEM的为Base64, 不带的为十六进制(大写).
    /// 不传口令的方法使用已打开并验证口令的卡环境(SpcInitEnvEx, SpcVerifyPIN 或 login).
    /// </summary>
    public partial class CusSecurity
    {
        /// <summary>
        /// PDF批量检查/加签由PDF签名插件完成, 按名称调用(它引用本插件, 不能反向引用).
        /// </summary>
        private const string PdfSignType = "TelraLia.Plugin.Cus.PdfSign.CusPdfSign, TelraLia.Plugin.Cus.PdfSign";

        /// <summary>
        /// 打开卡(初始化卡环境)
        /// </summary>
        public static ResultType SpcInitEnvEx(Dictionary<string, object> args)
        {
            // No names are required, so args is never read here.
            return BaseTemplate.CheckArgsInvoike(logger, args, (ref ResultType resultType) =>
            {
                return Done(resultType, WSSPSecureAPI.SpcInitEnvEx());
            });
        }

        /// <summary>
        /// 关闭卡(清理卡环境)
        /// </summary>
        public static ResultType SpcClearEnv(Dictionary<string, object> args)
        {
            return BaseTemplate.CheckArgsInvoike(logger, args, (ref ResultType resultType) =>
            {
                return Done(resultType, WSSPSecureAPI.SpcClearEnv());
            });
        }

        /// <summary>
        /// 验证口令(passwd), 卡须已打开
        /// </summary>
        public static ResultType SpcVerifyPIN(Dictionary<string, object> args)
        {
            return BaseTemplate.CheckArgsInvoike(logger, args, (ref ResultType resultType) =>
            {
                return Done(resultType, WSSPSecureAPI.SpcVerifyPIN(Convert.ToString(args["passwd"])));
            }, "$_passwd");
        }

        /// <summary>
        /// 打开卡并验证口令(passwd), 卡保持打开; 返回卡号. 口令错误时关卡.
        /// </summary>
        public static ResultType login(Dictionary<string, object> args)
        {
            // Any failure in open, verify or card-ID read clears the environment, so a failed
            // login never leaves the card open. On success it stays open for later calls that pass
            // no passwd.
            return BaseTemplate.CheckArgsInvoike(logger, args, (ref ResultType resultType) =>
            {
                uint errCode = WSSPSecureAPI.SpcInitEnvEx();
                if (errCode == 0)
                {
                    errCode = WSSPSecureAPI.SpcVerifyPIN(Convert.ToString(args["passwd"]));
                }
                string cardId = string.Empty;
                if (errCode == 0)
                {
                    errCode = WSSPSecureAPI.SpcGetCardID(out cardId);
                }
                if (errCode != 0)
                {
                    WSSPSecureAPI.SpcClearEnv();
                    // This builds a new result, so resultType is discarded.
                    return createErrResultType(errCode);
                }
                resultType.Result = true;
                resultType.addData(cardId);
                return resultType;
            }, "$_passwd");
        }

        /// <summary>
        /// 对inputData签名(十六进制)
        /// </summary>
        public static ResultType SpcSignData(Dictionary<string, object> args)
        {
            // passwd is optional here. When it is given, the template opens the card, verifies the
            // PIN and closes the card again around the signing.
            return CusSecurityTemplate.AutoVerifyPasswdInvoike(logger, args, (ref ResultType resultType) =>
            {
                return Sign(resultType, Encoding.UTF8.GetBytes(Convert.ToString(args["inputData"])), false);
            }, "$_inputData");
        }

        /// <summary>
        /// 开卡并验证口令(passwd)后对inputData签名(十六进制), 然后关卡
        /// </summary>
        public static ResultType signData(Dictionary<string, object> args)
        {
            // Because passwd is required, the template always opens the card, verifies the PIN and
            // closes it for this call.
            return CusSecurityTemplate.AutoVerifyPasswdInvoike(logger, args, (ref ResultType resultType) =>
            {
                return Sign(resultType, Encoding.UTF8.GetBytes(Convert.ToString(args["inputData"])), false);
            }, "$_passwd", "$_inputData");
        }

        /// <summary>
        /// 对Base64(PEM去头尾)给出的数据签名, 返回Base64
        /// </summary>
        public static ResultType SpcSignPemDataAsPem(Dictionary<string, object> args)
        {
            return CusSecurityTemplate.AutoVerifyPasswdInvoike(logger, args, (ref ResultType resultType) =>
            {
                // Invalid Base64 gives a DecodeError result (Err30100) instead of an exception.
                byte[] data = Decode(Convert.ToString(args["inData"]), true);
                return data == null ? DecodeError() : Sign(resultType, data, true);
            }, "$_inData");
        }

        /// <summary>
        /// 对十六进制给出的摘要直接签名(不再做摘要), 返回十六进制
        /// </summary>
        public static ResultType SpcSignDataNoHash(Dictionary<string, object> args)
        {
            return CusSecurityTemplate.AutoVerifyPasswdInvoike(logger, args, (ref ResultType resultType) =>
            {
                // The digest is hex text, for example "0A1B" becomes the bytes 0x0A, 0x1B. The
                // signature is returned as uppercase hex.
                return SignNoHash(resultType, Convert.ToString(args["inData"]), false);
            }, "$_inData");
        }

        /// <summary>
        /// 对Base64给出的摘要直接签名(不再做摘要), 返回Base64
        /// </summary>
        public static ResultType SpcSignDataNoHashAsPEM(Dictionary<string, object> args)
        {
            return CusSecurityTemplate.AutoVerifyPasswdInvoike(logger, args, (ref ResultType resultType) =>
            {
                return SignNoHash(resultType, Convert.ToString(args["inData"]), true);
            }, "$_inData");
        }

        /// <summary>
        /// szInfo的SHA-1摘要(十六进制), 不用卡
        /// </summary>
        public static ResultType SpcSHA1Digest(Dictionary<string, object> args)
        {
            return BaseTemplate.CheckArgsInvoike(logger, args, (ref ResultType resultType) =>
            {
                // SHA-1 gives 20 bytes: 40 hex characters here, or 28 Base64 characters in the PEM
                // variant.
                return Digest(resultType, Convert.ToString(args["szInfo"]), false);
            }, "$_szInfo");
        }

        /// <summary>
        /// szInfo的SHA-1摘要(Base64), 不用卡
        /// </summary>
        public static ResultType SpcSHA1DigestAsPEM(Dictionary<string, object> args)
        {
            return BaseTemplate.CheckArgsInvoike(logger, args, (ref ResultType resultType) =>
            {
                return Digest(resultType, Convert.ToString(args["szInfo"]), true);
            }, "$_szInfo");
        }

        /// <summary>
        /// 检查目录filePath下的PDF(filesInfo:[{fileName}]); 每个文件的结果带fileName和pdfInfo(空白页、分辨率等检查信息).
        /// </summary>
        public static ResultType LocalPdfBatchCheck(Dictionary<string, object> args)
        {
            return BaseTemplate.CheckArgsInvoike(logger, args, (ref ResultType resultType) =>
            {
                // filesInfo only has to be present. A null or non-array value throws here and
                // comes back as Err60000 from the template.
                object[] filesInfo = (object[])args["filesInfo"];
                ResultType result = InvokePdfSign("PdfFileBatchCheck", PdfArgs(args, filesInfo));
                // The file list dictionary is expected as Data[0] on success and as the third
                // Error entry on failure. Any other shape leaves the result unchanged.
                var ret = (result.Result ? result.Data.FirstOrDefault() : result.Error.ElementAtOrDefault(2)) as Dictionary<string, object>;
                var files = ret == null ? null : ret["filesInfo"] as List<Dictionary<string, object>>;
                // The two lists are matched by index, and the loop stops at the shorter one.
                for (int i = 0; files != null && i < files.Count && i < filesInfo.Length; i++)
                {
                    // This restores the caller's fileName and exposes pdfCheckInfo as pdfInfo, or
                    // null when it is missing. pdfCheckInfo itself is kept.
                    files[i]["fileName"] = ((Dictionary<string, object>)filesInfo[i])["fileName"];
                    files[i]["pdfInfo"] = files[i].ContainsKey("pdfCheckInfo") ? files[i]["pdfCheckInfo"] : null;
                }
                return result;
            }, "filesInfo", "$_assono", "$_filePath");
        }

        /// <summary>
        /// 用卡给目录filePath下的PDF加签(filesInfo:[{fileName, datetiem, Edoc_code, Edoc_Name}]),
        /// 加签后的文件替换原文件(replace默认Y). 不传口令时卡须已打开并验证口令.
        /// </summary>
        public static ResultType LocalPdfBatchAddSign(Dictionary<string, object> args)
        {
            return BaseTemplate.CheckArgsInvoike(logger, args, (ref ResultType resultType) =>
            {
                // The default applies only when the key is absent. A caller's value, even null, is
                // kept.
                var pdfArgs = PdfArgs(args, (object[])args["filesInfo"]);
                if (!pdfArgs.ContainsKey("replace"))
                {
                    pdfArgs["replace"] = "Y";
                }
                // All caller arguments, including passwd when given, are passed on to the PDF
                // plugin.
                return InvokePdfSign("PdfFileBatchAddSign", pdfArgs);
            }, "filesInfo", "$_assono", "$_filePath");
        }

        /// <summary>
        /// PDF签名插件的参数: 目录作rootPath, 每个文件的fileName作filePath.
        /// </summary>
        private static Dictionary<string, object> PdfArgs(Dictionary<string, object> args, object[] filesInfo)
        {
            // These are shallow copies: the caller's dictionaries are not modified, but nested
            // values are shared.
            var pdfArgs = new Dictionary<string, object>(args);
            pdfArgs["rootPath"] = args["filePath"];
            pdfArgs["filesInfo"] = filesInfo.Select(f =>
            {
                var file = new Dictionary<string, object>((Dictionary<string, object>)f);
                // Each copied file entry gets filePath equal to its fileName; the directory goes
                // in rootPath.
                file["filePath"] = file["fileName"];
                return (object)file;
            }).ToArray();
            return pdfArgs;
        }

        private static ResultType InvokePdfSign(string method, Dictionary<string, object> args)
        {
            // If the assembly or type cannot be loaded, this throws and becomes Err60000.
            // GetMethod looks up by name only, so the method must be public, static and not
            // overloaded.
            return (ResultType)Type.GetType(PdfSignType, true).GetMethod(method).Invoke(null, new object[] { args });
        }

        /// <summary>
        /// Native code 0 marks the passed instance successful. Any other code replaces it with a
        /// card error result.
        /// </summary>
        private static ResultType Done(ResultType resultType, uint errCode)
        {
            if (errCode != 0)
            {
                return createErrResultType(errCode);
            }
            resultType.Result = true;
            return resultType;
        }

        private static ResultType Sign(ResultType resultType, byte[] data, bool pem)
        {
            byte[] sign;
            uint errCode = WSSPSecureAPI.SpcSignData(data, out sign);
            if (errCode != 0)
            {
                return createErrResultType(errCode);
            }
            resultType.Result = true;
            resultType.addData(Encode(sign, pem));
            return resultType;
        }

        private static ResultType SignNoHash(ResultType resultType, string digest, bool pem)
        {
            byte[] data = Decode(digest, pem);
            if (data == null)
            {
                return DecodeError();
            }
            string cert;
            byte[] sign;
            // The signing certificate is also read, so a certificate read failure fails the call
            // even though a signature was made.
            uint errCode = WSSPSecureAPI.SpcSignDataNoHash(data, out cert, out sign);
            if (errCode != 0)
            {
                return createErrResultType(errCode);
            }
            resultType.Result = true;
            resultType.addData(Encode(sign, pem));
            return resultType;
        }

        private static ResultType Digest(ResultType resultType, string info, bool pem)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                resultType.Result = true;
                // Hashing the UTF-8 bytes means non-ASCII text digests differently than it would
                // under other encodings.
                resultType.addData(Encode(sha1.ComputeHash(Encoding.UTF8.GetBytes(info)), pem));
                return resultType;
            }
        }

        private static string Encode(byte[] data, bool pem)
        {
            // For example {0x0A, 0xFF} becomes "0AFF" as hex, or "Cv8=" as Base64.
            return pem ? Convert.ToBase64String(data) : BitConverter.ToString(data).Replace("-", "");
        }

        /// <summary>
        /// Base64或十六进制的数据; 格式不对时为null.
        /// </summary>
        private static byte[] Decode(string text, bool pem)
        {
            try
            {
                if (pem)
                {
                    return Convert.FromBase64String(text);
                }
                // Each byte needs two digits, so for example "ABC" is rejected.
                if (text.Length % 2 != 0)
                {
                    return null;
                }
                // Lowercase digits are accepted. A non-hex character throws FormatException, which
                // is caught below.
                return Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(i * 2, 2), 16)).ToArray();
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static ResultType DecodeError()
        {
            ResultType resultType = new ResultType();
            resultType.Result = false;
            resultType.addError("数据解码失败:须为Base64(PEM)或十六进制的数据");
            // Err30100 is inherited from BaseCompErrors, so its string is "Err:Base30100".
            resultType.addError(CustomErrors.Err30100);
            return resultType;
        }
    }
}
