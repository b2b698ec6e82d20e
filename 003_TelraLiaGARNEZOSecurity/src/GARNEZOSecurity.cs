/*
 * Exposes static plugin entry points that each take a string-keyed argument dictionary, check the
 * arguments they need and then call GFASecurityAPI to detect a key device, list and select
 * certificates, check a PIN, sign, verify, encrypt or decrypt. Each entry point builds a fresh
 * ResultType, sets Result, and adds either data or a message text followed by an error code, then
 * logs the serialized result and returns it; exceptions inside the body are caught and turned into
 * an internal-error result. CheckKeyStatus and CheckKeyStatusEx are the shared gate that most
 * operations pass first: the first turns the device detection into a count of zero or one and can
 * register a bundled DLL once through regsvr32, and the second also makes sure a certificate index
 * is selected. The selected certificate lives in the static GFASecurityAPI.Index, so it is shared
 * by every caller and kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TelraLia.Pub.Utils.entity;
using Newtonsoft.Json;
using System.Diagnostics;
using TelraLia.Pub.BaseComponent.component;
using TelraLia.Pub.Utils.helper;
using TelraLia.Pub.Utils.util;

namespace TelraLia.GARNEZO.Security
{
    /// <summary>
    /// Holds no instance state; every member is static. The only value shared between calls is
    /// GFASecurityAPI.Index, which SetSelectedCertIndex, GetSelectedCertIndex and CheckKeyStatusEx
    /// read and write, so a selection made by one call affects every later call.
    /// </summary>
    public class GARNEZOSecurity
    {
        /// <summary>
        /// One logger shared by every method. The pattern throughout is: arguments are logged at
        /// debug level on entry, a successful result at debug level, a rejected request at info
        /// level, and a caught exception at error level together with the exception.
        /// </summary>
        private static LoggerHelper logger = new LoggerHelper("GARNEZOSecurityPlugin");
        /// <summary>
        /// 插件组件中某方法
        /// </summary>
        /// <param name="args">插件组件方法入参：args.comparm为插件组件启动参数，各插件间可以按约定传递数据</param>
        /// <returns>插件方法处理返回，result.errorcode非空则表示错误。result.result=true表示操作成功</returns>
        public static ResultType DetectKey(Dictionary<string, object> args)
        {
            // Reports whether a key device is present, using only the presence check and not the
            // certificate selection. The arguments are logged but otherwise unused.
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(args));
            // A new ResultType per call; CheckKeyStatus writes its errors and Result directly into
            // this object, so on the early-return path below the result is already filled in.
            var resultType = new ResultType();
            try
            {
                // CheckKeyStatus maps the device detection to 0 or 1, so keyCount can never be
                // above 1 here.
                int keyCount = CheckKeyStatus(resultType);
                // On zero, CheckKeyStatus has already set Result to false and added the message
                // and Err40020, so the object is only logged and returned.
                if (keyCount <= 0)
                {
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                else
                {
                    // Because keyCount is at most 1, this message always reads with the number 1
                    // when a device is present.
                    string msg = string.Format("检测到{0}个UKey!", keyCount);
                    resultType.Result = true;
                    resultType.addData(msg);
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception ex)
            {
                // Also reached when CheckKeyStatus rethrows. By then CheckKeyStatus has already
                // added the internal-error text and Err60000, so the result then holds that pair
                // twice.
                resultType.Result = false;
                resultType.addError("Garnezo:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                    ex);
                return resultType;
            }
        }
        /// <summary>
		/// 插件组件中某方法
		/// </summary>
		/// <param name="args">插件组件方法入参：args.comparm为插件组件启动参数，各插件间可以按约定传递数据</param>
		/// <returns>插件方法处理返回，result.errorcode非空则表示错误。result.result=true表示操作成功</returns>
		public static ResultType GetFTKeySN(Dictionary<string, object> args)
        {
            // Needs only a connected device, not a selected certificate, so it works while
            // GFASecurityAPI.Index is still negative.
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(args));
            var resultType = new ResultType();
            try
            {
                int keyCount = CheckKeyStatus(resultType);
                if (keyCount <= 0)
                {
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                else
                {
                    // The serial is added as returned, with no empty check, so an empty or null
                    // value from the API is still reported with Result true.
                    string ftKeySN = GFASecurityAPI.GetFTKeySN();
                    resultType.Result = true;
                    resultType.addData(ftKeySN);
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception ex)
            {
                // Same exception handling as the other entry points: Result false, then the
                // internal-error text, then Err60000, then an error log that includes the
                // exception.
                resultType.Result = false;
                resultType.addError("Garnezo:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                    ex);
                return resultType;
            }
        }

        /// <summary>
		/// 插件组件中某方法
		/// </summary>
		/// <param name="args">插件组件方法入参：args.comparm为插件组件启动参数，各插件间可以按约定传递数据</param>
		/// <returns>插件方法处理返回，result.errorcode非空则表示错误。result.result=true表示操作成功</returns>
		public static ResultType GetSelectedCertIndex(Dictionary<string, object> args)
        {
            // Returns the current certificate index without checking for a device. It can also
            // make a selection itself, but only in the single-certificate case, and unlike
            // CheckKeyStatusEx it never asks the user to choose.
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(args));
            var resultType = new ResultType();
            try
            {
                // A negative Index means no certificate has been chosen yet; any value of zero or
                // more is returned as is, without checking it against the current list.
                int selectedIndex = GFASecurityAPI.Index;
                if (selectedIndex < 0)
                {
                    //如果只有唯一一个证书，那么直接选中它
                    Dictionary<int, string> certsNames = GFASecurityAPI.ListCertsNames();
                    // With zero or several certificates nothing is selected here, and the index
                    // stays negative.
                    if (certsNames.Count == 1)
                    {
                        foreach (var certItem in certsNames)
                        {
                            // Because Count is 1, the loop runs once. The chained assignment
                            // stores that key in the shared Index and in the local variable, so
                            // the value returned below matches the new selection.
                            GFASecurityAPI.Index = selectedIndex = certItem.Key;
                        }
                    }
                }
                // The index is always added as text data, even on failure. For example, with no
                // selection and two certificates the data is "-1" and the result fails; with a
                // selection of 2 the data is "2".
                resultType.addData(selectedIndex + "");
                // Success is defined only by the index being non-negative.
                resultType.Result = selectedIndex >= 0;
                if (!resultType.Result)
                {
                    resultType.addError("未选择卡!");
                    resultType.addError(GARNEZOErrors.Err40006);
                }
                logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return resultType;
            }
            catch (Exception ex)
            {
                // Reached when the list call throws; the result then carries no index data.
                resultType.Result = false;
                resultType.addError("Garnezo:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                    ex);
                return resultType;
            }
        }

        /// <summary>
		/// 插件组件中某方法
		/// </summary>
		/// <param name="args">插件组件方法入参：args.comparm为插件组件启动参数，各插件间可以按约定传递数据</param>
		/// <returns>插件方法处理返回，result.errorcode非空则表示错误。result.result=true表示操作成功</returns>
		public static ResultType ListCertsNames(Dictionary<string, object> args)
        {
            // Lists the certificates only after a device is detected. The dictionary keys are the
            // index values that SetSelectedCertIndex accepts, and the values are the display
            // names.
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(args));
            var resultType = new ResultType();
            try
            {
                int keyCount = CheckKeyStatus(resultType);
                if (keyCount <= 0)
                {
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                else
                {
                    // Listing does not change the selection, and an empty dictionary is still
                    // returned with Result true.
                    Dictionary<int, string> names = GFASecurityAPI.ListCertsNames();
                    resultType.Result = true;
                    resultType.addData(names);
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception ex)
            {
                resultType.Result = false;
                resultType.addError("Garnezo:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                    ex);
                return resultType;
            }
        }

        /// <summary>
		/// 插件组件中某方法
		/// </summary>
		/// <param name="args">插件组件方法入参：args.comparm为插件组件启动参数，各插件间可以按约定传递数据</param>
		/// <returns>插件方法处理返回，result.errorcode非空则表示错误。result.result=true表示操作成功</returns>
		public static ResultType SetSelectedCertIndex(Dictionary<string, object> args)
        {
            // Changes the shared selection after checking that the requested index exists in the
            // current certificate list. It does not run the device check first.
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(args));
            var resultType = new ResultType();
            try
            {
                // Only the presence of the key is tested. A present key with a null value reaches
                // the conversion below, where Convert.ToInt32(null) yields 0, so it is treated as
                // index 0.
                if (args.ContainsKey("index"))
                {
                    //检查args中的遍历index是否真的存在
                    Dictionary<int, string> names = GFASecurityAPI.ListCertsNames();
                    //调试所有证书的列表
                    foreach (var entry in names)
                    {
                        // Each listed certificate is logged at debug level, so the available
                        // indices can be matched against a rejected request in the log.
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                            "证书列表：key=" + entry.Key + ";value=" + entry.Value);
                    }
                    // An empty list is checked before the requested index is parsed, so with no
                    // certificates even a malformed index value gets Err40001 and not a conversion
                    // failure.
                    if (names.Count <= 0)
                    {
                        resultType.Result = false;
                        resultType.addError("未找到证书!");
                        resultType.addError(GARNEZOErrors.Err40001);
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    // Accepts boxed numbers and numeric strings. A string such as "abc" throws
                    // FormatException and ends in the internal-error path. A double is rounded to
                    // the nearest integer, so 3.7 becomes 4.
                    int idx = Convert.ToInt32(args["index"]);
                    // For example, with certificates under keys 0 and 2, an index of 2 is accepted
                    // and an index of 1 is rejected with Err40002.
                    if (!names.ContainsKey(idx))
                    {
                        resultType.Result = false;
                        resultType.addError("您设置证书下标不存在!");
                        resultType.addError(GARNEZOErrors.Err40002);
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    // Once stored, CheckKeyStatusEx sees a non-negative Index and skips
                    // auto-selection and the selection box on every later call, until the index is
                    // changed again.
                    GFASecurityAPI.Index = idx;
                    resultType.Result = true;
                    resultType.addData("成功!");
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;

                }
                else
                {
                    // A missing index key is reported with the generic argument error code
                    // Err50000.
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数:index");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception ex)
            {
                // Covers conversion failures of the index and exceptions from the list call.
                resultType.Result = false;
                resultType.addError("Garnezo:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                    ex);
                return resultType;
            }
        }

        /// <summary>
		/// 插件组件中某方法
		/// </summary>
		/// <param name="args">插件组件方法入参</param>
		/// <returns>插件方法处理返回，result.errorcode非空则表示错误。result.result=true表示操作成功</returns>
		public static ResultType CheckUsbKeyPin(Dictionary<string, object> args)
        {
            // The entry log uses the masked copy, so the PIN is written as asterisks. The (string)
            // cast in the check below throws InvalidCastException for a non-string passwd, and
            // that ends in the internal-error path and not in the argument error.
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(MaskSecretArgs(args)));
            var resultType = new ResultType();
            try
            {
                //检查args中的passwd参数不能为空白
                if (args.ContainsKey("passwd") && !string.IsNullOrEmpty((string)args["passwd"]))
                {
                    // The full gate runs, so a certificate must be selected before the PIN is
                    // checked, and this may trigger auto-selection or the selection box first.
                    int keyCount = CheckKeyStatusEx(resultType);
                    if (keyCount <= 0)
                    {
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    string pin = Convert.ToString(args["passwd"]);
                    // Only a return of 0 counts as success; every other value, negative or
                    // positive, is treated as a failed check.
                    int ret = GFASecurityAPI.CheckUsbKeyPin(pin);
                    if (ret != 0)
                    {
                        resultType.Result = false;
                        resultType.addError("密码验证失败!");
                        resultType.addError(GARNEZOErrors.Err40000);
                        // The raw return value is added as text after the code. For example, a
                        // return of -5 gives the errors "密码验证失败!", Err40000, "-5" in that order.
                        resultType.addError(""+ret);
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    else
                    {
                        resultType.Result = true;
                        resultType.addData("成功!");
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                }
                else
                {
                    // Reached both when passwd is absent and when it is an empty string or null.
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数:passwd");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception ex)
            {
                // Covers a non-string passwd and exceptions from the gate or from the PIN call.
                resultType.Result = false;
                resultType.addError("Garnezo:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                    ex);
                return resultType;
            }
        }

		/// <summary>
		/// 插件组件中某方法
		/// </summary>
		/// <param name="args">插件组件方法入参</param>
		/// <returns>插件方法处理返回，result.errorcode非空则表示错误。result.result=true表示操作成功</returns>
		public static ResultType VerifyValid(Dictionary<string, object> args)
        {
            // Checks the selected certificate through GFASecurityAPI.VerifyValid, with an integer
            // flag and an optional extra argument.
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(args));
            var resultType = new ResultType();
            try
            {
                //检查args中是否包含flag参数
                if (args.ContainsKey("flag"))
                {
                    // Runs after the flag check, so a request without flag is rejected without
                    // touching the device.
                    int keyCount = CheckKeyStatusEx(resultType);
                    if (keyCount <= 0)
                    {
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }

                    // A null flag converts to 0, and a non-numeric string throws, which leads to
                    // the internal-error result.
                    int flag = Convert.ToInt32(args["flag"]);
                    // exArg is passed through as the original object, or as null when absent; this
                    // method does not inspect or convert it.
                    int ret = GFASecurityAPI.VerifyValid(flag,args.ContainsKey("exArg") ? (args["exArg"]) : null);
                    if (ret != 0)
                    {
                        resultType.Result = false;
                        resultType.addError("验证证书失败!");
                        resultType.addError(GARNEZOErrors.Err40003);
                        // Unlike CheckUsbKeyPin, the return code is added here as a number and not
                        // as text, which changes how it serializes.
                        resultType.addError(ret);
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    else
                    {
                        resultType.Result = true;
                        resultType.addData("成功!");
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                }
                else
                {
                    // Only the absence of flag is checked; a present but null flag is not rejected
                    // here.
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数:flag");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception ex)
            {
                // Covers flag conversion errors and exceptions from the gate or from the validity
                // call.
                resultType.Result = false;
                resultType.addError("Garnezo:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                    ex);
                return resultType;
            }
        }

        /// <summary>
		/// 插件组件中某方法
		/// </summary>
		/// <param name="args">插件组件方法入参：args.comparm为插件组件启动参数，各插件间可以按约定传递数据</param>
		/// <returns>插件方法处理返回，result.errorcode非空则表示错误。result.result=true表示操作成功</returns>
		public static ResultType GetEncodedCert(Dictionary<string, object> args)
        {
            // Returns the selected certificate in the encoded form given by
            // GFASecurityAPI.GetEncodedCert, after the full device and selection gate.
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(args));
            var resultType = new ResultType();
            try
            {
                // This gate takes no arguments, so it always runs first and may ask for a
                // certificate selection.
                int keyCount = CheckKeyStatusEx(resultType);
                if (keyCount <= 0)
                {
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                string rv = GFASecurityAPI.GetEncodedCert();
                // An empty or null string from the API is the only failure signal this method
                // checks for.
                if (string.IsNullOrEmpty(rv))
                {
                    resultType.Result = false;
                    resultType.addError("获取证书失败!");
                    resultType.addError(GARNEZOErrors.Err40004);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                resultType.Result = true;
                resultType.addData(rv);
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return resultType;
            }
            catch (Exception ex)
            {
                resultType.Result = false;
                resultType.addError("Garnezo:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                    ex);
                return resultType;
            }
        }

        /// <summary>
		/// 插件组件中某方法
		/// </summary>
		/// <param name="args">插件组件方法入参：args.comparm为插件组件启动参数，各插件间可以按约定传递数据</param>
		/// <returns>插件方法处理返回，result.errorcode非空则表示错误。result.result=true表示操作成功</returns>
		public static ResultType GetCertInfo(Dictionary<string, object> args)
        {
            // Returns the fields of the selected certificate as a string-to-string dictionary.
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(args));
            var resultType = new ResultType();
            try
            {
                int keyCount = CheckKeyStatusEx(resultType);
                if (keyCount <= 0)
                {
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                Dictionary<string, string> rv = GFASecurityAPI.GetCertInfo();
                // Both a null dictionary and an empty one are treated as failure with Err40005.
                if (rv == null || rv.Count == 0)
                {
                    resultType.Result = false;
                    resultType.addError("获取证书信息失败!");
                    resultType.addError(GARNEZOErrors.Err40005);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                resultType.Result = true;
                // The whole dictionary is added as one data item, so the caller receives the
                // name/value pairs together.
                resultType.addData(rv);
                logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return resultType;
            }
            catch (Exception ex)
            {
                resultType.Result = false;
                resultType.addError("Garnezo:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                    ex);
                return resultType;
            }
        }
        /// <summary>
		/// 插件组件中某方法
		/// </summary>
		/// <param name="args">插件组件方法入参：args.comparm为插件组件启动参数，各插件间可以按约定传递数据</param>
		/// <returns>插件方法处理返回，result.errorcode非空则表示错误。result.result=true表示操作成功</returns>
		public static ResultType SignMessage(Dictionary<string, object> args)
        {
            // Signs a single message with the selected certificate. The entry log writes the full
            // arguments, message included, because only passwd and key are masked elsewhere.
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(args));
            var resultType = new ResultType();
            try
            {
                //检查args中的message参数不能为空白
                if (args.ContainsKey("message") && !string.IsNullOrEmpty((string)args["message"]))
                {
                    // Runs after the message check, so an empty message is rejected as an argument
                    // error without touching the device.
                    int keyCount = CheckKeyStatusEx(resultType);
                    if (keyCount <= 0)
                    {
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    //检查args中的option参数是否存在，如果存在则设置
                    string message = Convert.ToString(args["message"]);
                    // option defaults to false. Convert.ToBoolean accepts a bool, a non-zero or
                    // zero number, or the strings "true" or "false"; a string such as "1" throws
                    // and ends in the internal-error path.
                    bool option = args.ContainsKey("option") ? Convert.ToBoolean(args["option"]) : false;
                    //调用签名数据接口
                    string signMessageRtn = GFASecurityAPI.SignMessage(message, option);
                    //检查签名数据接口是否出错
                    if (string.IsNullOrEmpty(signMessageRtn))
                    {
                        // An empty or null signature is the failure signal. Err40100 is the same
                        // code used by the batch and file signing paths.
                        resultType.Result = false;
                        resultType.addError("签名失败!");
                        resultType.addError(GARNEZOErrors.Err40100);
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    else
                    {
                        resultType.Result = true;
                        // The signature text is returned as data, just as the API produced it.
                        resultType.addData(signMessageRtn);
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                }
                else
                {
                    // Reached when message is absent, null or empty.
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数:message");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception ex)
            {
                // Covers a non-string message, option conversion errors and exceptions from the
                // gate or from signing.
                resultType.Result = false;
                resultType.addError("Garnezo:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                    ex);
                return resultType;
            }
        }

        /// <summary>
		/// 插件组件中某方法
		/// </summary>
		/// <param name="args">插件组件方法入参：args.comparm为插件组件启动参数，各插件间可以按约定传递数据</param>
		/// <returns>插件方法处理返回，result.errorcode非空则表示错误。result.result=true表示操作成功</returns>
		public static ResultType BatchSignMessage(Dictionary<string, object> args)
        {
            // Signs many messages in one call and returns the signatures in input order. Items may
            // be Base64-encoded UTF-8 text or plain text.
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(args));
            var resultType = new ResultType();
            try
            {
                //检查args中的messages参数是否存在
                if (args.ContainsKey("messages"))
                {
                    // The device and selection gate runs before the array is inspected, so an
                    // empty array with no device reports the device error first.
                    int keyCount = CheckKeyStatusEx(resultType);
                    if (keyCount <= 0)
                    {
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    //获取各个条目
                    object[] messageItems = (object[])args["messages"];
                    // The cast just before this requires an object[]; any other collection type
                    // throws InvalidCastException and gives the internal error. A null value casts
                    // to null and is caught by this check.
                    if (messageItems == null || messageItems.Length == 0)
                    {
                        resultType.Result = false;
                        resultType.addError("传入的参数值为空白数组!");
                        resultType.addError(BaseCompErrors.Err50000);
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    //检查args中的option参数是否存在，如果存在则设置
                    bool option = args.ContainsKey("option") ? Convert.ToBoolean(args["option"]) : false;
                    //循环中是否有错误
                    bool hasError = false;
                    //循环中的签名数据
                    string[] signDatas = new string[messageItems.Length];
                    //遍历要签名的内容
                    for (int i = 0; i < messageItems.Length; i++)
                    {
                        // Each item is decoded and signed on its own, so one bad item does not
                        // stop the others.
                        string message = string.Empty;
                        try
                        {
                            // Tries Base64 first and reads the bytes as UTF-8. For example,
                            // "SGVsbG8=" is signed as "Hello".
                            message = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(messageItems[i])));
                        }
                        catch (FormatException ex)
                        {
                            // The raw item is written to the info log when it is not valid Base64.
                            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "内容不是Base64编码的,或者编码错误,内容为:" + messageItems[i] + "\n" + ex.Message);
                            // Text that fails Base64 decoding is signed as given. Text that
                            // happens to be valid Base64, such as "abcd", is decoded instead and
                            // signed as the resulting characters.
                            message = Convert.ToString(messageItems[i]);
                        }

                        // A null item becomes "" through Convert.ToString, and decoding "" gives
                        // no bytes, so null and empty items both leave an empty entry without
                        // setting hasError.
                        if (string.IsNullOrEmpty(message))
                        {
                            signDatas[i] = string.Empty;
                            continue;
                        }
                        //调用签名数据接口
                        string signMessageRtn = GFASecurityAPI.SignMessage(message, option);
                        //检查签名数据接口是否出错
                        signDatas[i] = signMessageRtn;
                        // A failure only sets the flag; the loop goes on and still signs the
                        // remaining items.
                        if (string.IsNullOrEmpty(signMessageRtn))
                        {
                            hasError = true;
                        }
                    }
                    // The array under "signedData" has the same length and order as the input, so
                    // index i always belongs to input item i.
                    var resultData = new Dictionary<string, string[]>();
                    resultData["signedData"] = signDatas;
                    // For example, with three items where the second fails to sign, the data is
                    // ["sigA","","sigC"] and Result is false.
                    if (hasError)
                    {
                        resultType.Result = false;
                        resultType.addError("部分或全部数据签名发生错误!");
                        resultType.addError(GARNEZOErrors.Err40100);
                        // On partial failure the per-item array is added to the errors and not the
                        // data, so the successful signatures are found there.
                        resultType.addError(resultData);
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    else
                    {
                        resultType.Result = true;
                        resultType.addData(resultData);
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                }
                else
                {
                    // Only the absence of messages is checked here; a null or empty value is
                    // rejected by the array check above.
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数:messages");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception ex)
            {
                // Covers a wrong messages type, option conversion errors and exceptions from the
                // gate or from signing.
                resultType.Result = false;
                resultType.addError("Garnezo:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                    ex);
                return resultType;
            }
        }

        /// <summary>
		/// 插件组件中某方法
		/// </summary>
		/// <param name="args">插件组件方法入参：args.comparm为插件组件启动参数，各插件间可以按约定传递数据</param>
		/// <returns>插件方法处理返回，result.errorcode非空则表示错误。result.result=true表示操作成功</returns>
		public static ResultType VerifyMsg(Dictionary<string, object> args)
        {
            // Verifies a signature against its original text without running the device gate, so
            // it works with no key connected and no certificate selected.
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(args));
            var resultType = new ResultType();
            try
            {
                //检查p7message和message是否存在且不为空
                if (args.ContainsKey("p7message") && !string.IsNullOrEmpty((string)args["p7message"]) &&
                    args.ContainsKey("message") && !string.IsNullOrEmpty((string)args["message"]))
                {
                    //检查args中的p7message和message参数
                    string p7message = Convert.ToString(args["p7message"]);
                    // Unlike BatchVerifyMsg, the message is used as given and is never
                    // Base64-decoded.
                    string message = Convert.ToString(args["message"]);
                    // option is parsed the same way as in SignMessage and defaults to false.
                    bool option = args.ContainsKey("option") ? Convert.ToBoolean(args["option"]) : false;
                    //调用验签接口
                    bool verifyMsgRtn = GFASecurityAPI.VerifyMsg(p7message, message, option);
                    //检查验签接口是否出错
                    if (!verifyMsgRtn)
                    {
                        // A false return is reported with Err40101, the code shared by all
                        // verification paths.
                        resultType.Result = false;
                        resultType.addError("验签失败!");
                        resultType.addError(GARNEZOErrors.Err40101);
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    else
                    {
                        resultType.Result = true;
                        resultType.addData("验签成功!");
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                }
                else
                {
                    // Both p7message and message must be present and non-empty; a non-string value
                    // for either throws in the cast and gives the internal error.
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数:p7message和message");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception ex)
            {
                resultType.Result = false;
                resultType.addError("Garnezo:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                    ex);
                return resultType;
            }
        }

        /// <summary>
		/// 插件组件中某方法
		/// </summary>
		/// <param name="args">插件组件方法入参：args.comparm为插件组件启动参数，各插件间可以按约定传递数据</param>
		/// <returns>插件方法处理返回，result.errorcode非空则表示错误。result.result=true表示操作成功</returns>
		public static ResultType BatchVerifyMsg(Dictionary<string, object> args)
        {
            // Verifies pairs of signature and message in one call, also without the device gate.
            // Element i of p7messages is checked against element i of messages.
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(args));
            var resultType = new ResultType();
            try
            {
                //检查args中的p7messages,messages参数是否存在
                if (args.ContainsKey("p7messages") && args.ContainsKey("messages"))
                {
                    //获取各个条目
                    object[] p7messageItems = (object[])args["p7messages"];
                    // Both values must be object[]; a null value casts to null and is caught by
                    // the check that follows.
                    object[] messageItems = (object[])args["messages"];
                    // An empty or null array on either side rejects the whole request before any
                    // verification.
                    if (p7messageItems == null || p7messageItems.Length == 0 ||
                        messageItems == null || messageItems.Length == 0
                        )
                    {
                        resultType.Result = false;
                        resultType.addError("传入的参数值为空白数组!");
                        resultType.addError(BaseCompErrors.Err50000);
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    // The pairing is by position, so the lengths must match; for example, 3
                    // signatures with 2 messages are rejected with Err50000.
                    if (p7messageItems.Length != messageItems.Length)
                    {
                        resultType.Result = false;
                        resultType.addError("传入的参数p7messages与messages数组不匹配!");
                        resultType.addError(BaseCompErrors.Err50000);
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    //检查args中的option参数是否存在，如果存在则设置
                    bool option = args.ContainsKey("option") ? Convert.ToBoolean(args["option"]) : false;
                    //循环中是否有错误
                    bool hasError = false;
                    //循环中的验签结果
                    string[] verifyResults = new string[p7messageItems.Length];
                    //遍历要验签的内容
                    for (int i = 0; i < p7messageItems.Length; i++)
                    {
                        // Only the message side is decoded; the signature item is passed on as its
                        // string form.
                        string p7message = Convert.ToString(p7messageItems[i]);
                        string message = string.Empty;
                        try
                        {
                            // The same Base64-then-UTF-8 decoding as BatchSignMessage, so both
                            // batch methods read message items the same way.
                            message = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(messageItems[i])));
                        }
                        catch (FormatException ex)
                        {
                            logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "内容不是Base64编码的,或者编码错误,内容为:" + messageItems[i] + "\n" + ex.Message);
                            // Fallback to the raw text, so plain-text messages can still be
                            // verified.
                            message = Convert.ToString(messageItems[i]);
                        }

                        // A pair is skipped only when both sides are empty; if only one side is
                        // empty, the pair still goes to the API and usually fails.
                        if (string.IsNullOrEmpty(message) && string.IsNullOrEmpty(p7message))
                        {
                            // A skipped pair gets a status text and does not count as a failure.
                            verifyResults[i] = "空白数据!";
                            continue;
                        }
                        //调用验签接口
                        bool verifyMsgRtn = GFASecurityAPI.VerifyMsg(p7message, message, option);
                        //检查验签结果
                        if (verifyMsgRtn)
                        {
                            verifyResults[i] = "验签成功!";
                        }
                        else
                        {
                            verifyResults[i] = "验签失败!";
                            // Any failed pair sets the flag, but later pairs are still verified.
                            hasError = true;
                        }
                    }
                    // The array under "verifyData" holds one status text per input position, not
                    // booleans.
                    var resultData = new Dictionary<string, string[]>();
                    resultData["verifyData"] = verifyResults;
                    // For example, pairs that verify, fail and are both empty give
                    // ["验签成功!","验签失败!","空白数据!"] with Result false.
                    if (hasError)
                    {
                        resultType.Result = false;
                        resultType.addError("部分或全部数据验签失败!");
                        resultType.addError(GARNEZOErrors.Err40101);
                        // As in BatchSignMessage, on failure the per-item statuses are added to
                        // the errors and not the data.
                        resultType.addError(resultData);
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    else
                    {
                        resultType.Result = true;
                        resultType.addData(resultData);
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                }
                else
                {
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数:p7messages和messages");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception ex)
            {
                // Covers wrong array types, option conversion errors and exceptions from
                // verification.
                resultType.Result = false;
                resultType.addError("Garnezo:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                    ex);
                return resultType;
            }
        }

        /// <summary>
		/// 插件组件中某方法
		/// </summary>
		/// <param name="args">插件组件方法入参：args.comparm为插件组件启动参数，各插件间可以按约定传递数据</param>
		/// <returns>插件方法处理返回，result.errorcode非空则表示错误。result.result=true表示操作成功</returns>
		public static ResultType EnvelopedSignFile(Dictionary<string, object> args)
        {
            // Signs a file, given by path, with the selected certificate, and returns the
            // signature text from GFASecurityAPI.EnvelopedSignFile.
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(args));
            var resultType = new ResultType();
            try
            {
                //检查args中的inFile参数不能为空白
                if (args.ContainsKey("inFile") && !string.IsNullOrEmpty((string)args["inFile"]))
                {
                    // Runs after the inFile check, so a missing path is rejected without touching
                    // the device.
                    int keyCount = CheckKeyStatusEx(resultType);
                    if (keyCount <= 0)
                    {
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    string inFile = Convert.ToString(args["inFile"]);
                    // The path is passed on as given; this method does not check that the file
                    // exists, so a bad path shows up as an empty result or an exception from the
                    // API.
                    string rv = GFASecurityAPI.EnvelopedSignFile(inFile);
                    // An empty or null return is the failure signal and uses the same Err40100 as
                    // message signing.
                    if (string.IsNullOrEmpty(rv))
                    {
                        resultType.Result = false;
                        resultType.addError("生成文件签名失败!");
                        resultType.addError(GARNEZOErrors.Err40100);
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    else
                    {
                        resultType.Result = true;
                        resultType.addData(rv);
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                }
                else
                {
                    // Reached when inFile is absent, null or empty.
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数:inFile");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception ex)
            {
                resultType.Result = false;
                resultType.addError("Garnezo:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                    ex);
                return resultType;
            }
        }
        /// <summary>
		/// 插件组件中某方法
		/// </summary>
		/// <param name="args">插件组件方法入参：args.comparm为插件组件启动参数，各插件间可以按约定传递数据</param>
		/// <returns>插件方法处理返回，result.errorcode非空则表示错误。result.result=true表示操作成功</returns>
		public static ResultType EnvelopedVerifyFile(Dictionary<string, object> args)
        {
            // Verifies a signature against a file without the device gate.
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(args));
            var resultType = new ResultType();
            try
            {
                //检查p7message和inFile是否存在且不为空
                if (args.ContainsKey("p7message") && !string.IsNullOrEmpty((string)args["p7message"]) &&
                    args.ContainsKey("inFile") && !string.IsNullOrEmpty((string)args["inFile"]))
                {
                    //检查args中的p7message和inFile参数
                    string p7message = Convert.ToString(args["p7message"]);
                    // Both values are passed to GFASecurityAPI.EnvelopedVerifyFile as given; the
                    // path is not checked here.
                    string inFile = Convert.ToString(args["inFile"]);
                    //调用文件验签接口
                    bool verifyMsgRtn = GFASecurityAPI.EnvelopedVerifyFile(p7message, inFile);
                    //检查验签接口是否出错
                    if (!verifyMsgRtn)
                    {
                        // A false return gives the file-specific text with the shared verification
                        // code Err40101.
                        resultType.Result = false;
                        resultType.addError("文件验签失败!");
                        resultType.addError(GARNEZOErrors.Err40101);
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    else
                    {
                        resultType.Result = true;
                        resultType.addData("验签成功!");
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                }
                else
                {
                    // Both p7message and inFile must be non-empty strings.
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数:p7message和inFile");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception ex)
            {
                resultType.Result = false;
                resultType.addError("Garnezo:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                    ex);
                return resultType;
            }
        }

        /// <summary>
		/// 插件组件中某方法
		/// </summary>
		/// <param name="args">插件组件方法入参：args.comparm为插件组件启动参数，各插件间可以按约定传递数据</param>
		/// <returns>插件方法处理返回，result.errorcode非空则表示错误。result.result=true表示操作成功</returns>
		public static ResultType DirectCrypt(Dictionary<string, object> args)
        {
            // Encrypts a text with GFASecurityAPI.DirectCryptPubKey after the full gate, so a
            // selected certificate is required.
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(args));
            var resultType = new ResultType();
            try
            {
                //检查args中的message参数不能为空白
                if (args.ContainsKey("message") && !string.IsNullOrEmpty((string)args["message"]))
                {
                    // Runs after the message check; an empty message never triggers a certificate
                    // selection.
                    int keyCount = CheckKeyStatusEx(resultType);
                    if (keyCount <= 0)
                    {
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    //检查args中的message参数
                    string message = Convert.ToString(args["message"]);

                    // The text is passed as given; the result is the string returned by the API.
                    string rv = GFASecurityAPI.DirectCryptPubKey(message);
                    // An empty or null return is the failure signal and is reported with Err40110,
                    // which CryptFile also uses.
                    if (string.IsNullOrEmpty(rv))
                    {
                        resultType.Result = false;
                        resultType.addError("数据加密失败!");
                        resultType.addError(GARNEZOErrors.Err40110);
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    else
                    {
                        resultType.Result = true;
                        resultType.addData(rv);
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                }
                else
                {
                    // Reached when message is absent, null or empty.
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数:message");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception ex)
            {
                resultType.Result = false;
                resultType.addError("Garnezo:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                    ex);
                return resultType;
            }
        }

        /// <summary>
		/// 插件组件中某方法
		/// </summary>
		/// <param name="args">插件组件方法入参：args.comparm为插件组件启动参数，各插件间可以按约定传递数据</param>
		/// <returns>插件方法处理返回，result.errorcode非空则表示错误。result.result=true表示操作成功</returns>
		public static ResultType DirectDecrypt(Dictionary<string, object> args)
        {
            // Decrypts through GFASecurityAPI.DirectDecryptPriKey; the input is read from the
            // p7message argument, not from message.
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(args));
            var resultType = new ResultType();
            try
            {
                //检查args中的p7message参数不能为空白
                if (args.ContainsKey("p7message") && !string.IsNullOrEmpty((string)args["p7message"]))
                {
                    // The full gate runs, so the certificate used is the one in
                    // GFASecurityAPI.Index.
                    int keyCount = CheckKeyStatusEx(resultType);
                    if (keyCount <= 0)
                    {
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    //检查args中的p7message参数
                    string message = Convert.ToString(args["p7message"]);

                    // The returned text is passed on unchanged as data on success.
                    string rv = GFASecurityAPI.DirectDecryptPriKey(message);
                    // An empty or null result is reported with Err40111, shared with DecryptFile.
                    if (string.IsNullOrEmpty(rv))
                    {
                        resultType.Result = false;
                        resultType.addError("数据解密失败!");
                        resultType.addError(GARNEZOErrors.Err40111);
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    else
                    {
                        resultType.Result = true;
                        resultType.addData(rv);
                        logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                }
                else
                {
                    // Reached when p7message is absent, null or empty.
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数:p7message");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception ex)
            {
                resultType.Result = false;
                resultType.addError("Garnezo:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                    ex);
                return resultType;
            }
        }
        /// <summary>
		/// 插件组件中某方法
		/// </summary>
		/// <param name="args">插件组件方法入参：args.comparm为插件组件启动参数，各插件间可以按约定传递数据</param>
		/// <returns>插件方法处理返回，result.errorcode非空则表示错误。result.result=true表示操作成功</returns>
		public static ResultType CryptFile(Dictionary<string, object> args)
        {
            // Encrypts the file at inFile into outFile through GFASecurityAPI.CryptFilePubKey,
            // after the full gate.
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(args));
            var resultType = new ResultType();
            try
            {
                //检查args中的inFile,outFile参数不能为空白
                if (args.ContainsKey("inFile") && !string.IsNullOrEmpty((string)args["inFile"]) &&
                    args.ContainsKey("outFile") && !string.IsNullOrEmpty((string)args["outFile"]))
                {
                    // Runs after both paths are checked, so a missing path never reaches the
                    // device.
                    int keyCount = CheckKeyStatusEx(resultType);
                    if (keyCount <= 0)
                    {
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    //检查args中的inFile和outFile参数
                    string inFile = Convert.ToString(args["inFile"]);
                    string outFile = Convert.ToString(args["outFile"]);

                    // The inner try separates failures of the encryption call from failures
                    // earlier in the method.
                    bool rv;
                    try
                    {
                        // A false return is a reported failure; an exception is handled by the
                        // inner catch below.
                        rv = GFASecurityAPI.CryptFilePubKey(inFile, outFile);
                        if (!rv)
                        {
                            resultType.Result = false;
                            resultType.addError("文件加密失败!");
                            resultType.addError(GARNEZOErrors.Err40110);
                            logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                                "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                            return resultType;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from the encryption call gets Err60001 with its message in
                        // the text, not the Err60000 of the outer catch, which still covers casts
                        // and exceptions from the gate.
                        resultType.Result = false;
                        resultType.addError("文件加密报错!"+ex.Message);
                        resultType.addError(BaseCompErrors.Err60001);
                        logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                            ex);
                        return resultType;
                    }
                    // Reached only when the call returned true; the data is a fixed text, and the
                    // output file itself is the result.
                    resultType.Result = true;
                    resultType.addData("成功!");
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                else
                {
                    // Both inFile and outFile must be non-empty strings.
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数:inFile和outFile");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception ex)
            {
                resultType.Result = false;
                resultType.addError("Garnezo:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                    ex);
                return resultType;
            }
        }
        /// <summary>
		/// 插件组件中某方法
		/// </summary>
		/// <param name="args">插件组件方法入参：args.comparm为插件组件启动参数，各插件间可以按约定传递数据</param>
		/// <returns>插件方法处理返回，result.errorcode非空则表示错误。result.result=true表示操作成功</returns>
		public static ResultType DecryptFile(Dictionary<string, object> args)
        {
            // Decrypts the file at inFile into outFile through GFASecurityAPI.DecryptFilePriKey,
            // with the same two-level exception handling as CryptFile.
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(args));
            var resultType = new ResultType();
            try
            {
                //检查args中的inFile,outFile参数不能为空白
                if (args.ContainsKey("inFile") && !string.IsNullOrEmpty((string)args["inFile"]) &&
                    args.ContainsKey("outFile") && !string.IsNullOrEmpty((string)args["outFile"]))
                {
                    // The full gate runs first, so the certificate in GFASecurityAPI.Index is the
                    // one used for decryption.
                    int keyCount = CheckKeyStatusEx(resultType);
                    if (keyCount <= 0)
                    {
                        logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    //检查args中的inFile和outFile参数
                    string inFile = Convert.ToString(args["inFile"]);
                    string outFile = Convert.ToString(args["outFile"]);

                    bool rv;
                    try
                    {
                        // A false return is reported with Err40111; an exception goes to the inner
                        // catch.
                        rv = GFASecurityAPI.DecryptFilePriKey(inFile, outFile);
                        if (!rv)
                        {
                            resultType.Result = false;
                            resultType.addError("文件解密失败!");
                            resultType.addError(GARNEZOErrors.Err40111);
                            logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                                "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                            return resultType;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception text is added to the message and coded Err60001, so a
                        // caller can tell a failing call apart from a general internal error.
                        resultType.Result = false;
                        resultType.addError("文件解密报错!" + ex.Message);
                        resultType.addError(BaseCompErrors.Err60001);
                        logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                            ex);
                        return resultType;
                    }
                    // Reached only when decryption returned true.
                    resultType.Result = true;
                    resultType.addData("成功!");
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                else
                {
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数:inFile和outFile");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception ex)
            {
                resultType.Result = false;
                resultType.addError("Garnezo:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                    ex);
                return resultType;
            }
        }
		
        /// <summary>
		/// 插件组件中某方法
		/// </summary>
		/// <param name="args">插件组件方法入参：args.comparm为插件组件启动参数，各插件间可以按约定传递数据</param>
		/// <returns>插件方法处理返回，result.errorcode非空则表示错误。result.result=true表示操作成功</returns>
		public static ResultType GenertKey(Dictionary<string, object> args)
        {
            // Asks GFASecurityAPI.GenertKey for a symmetric key. It needs no device or selection
            // and ignores the arguments.
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(args));
            var resultType = new ResultType();
            try
            {
                // An empty or null string is the only failure signal.
                string rv = GFASecurityAPI.GenertKey();
                if (string.IsNullOrEmpty(rv))
                {
                    resultType.Result = false;
                    resultType.addError("生成对称密钥失败!");
                    resultType.addError(GARNEZOErrors.Err40120);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                else
                {
                    // The key is returned as data for use as the key argument of SymEncryptFile
                    // and SymDecryptFile.
                    resultType.Result = true;
                    resultType.addData(rv);
                    // The success log writes only a fixed text and not the serialized result, so
                    // the generated key does not appear in the log, unlike the other success
                    // paths.
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                        "试图返回:生成对称密钥成功.");
                    return resultType;
                }
            }
            catch (Exception ex)
            {
                resultType.Result = false;
                resultType.addError("Garnezo:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                    ex);
                return resultType;
            }
        }
        /// <summary>
		/// 插件组件中某方法
		/// </summary>
		/// <param name="args">插件组件方法入参：args.comparm为插件组件启动参数，各插件间可以按约定传递数据</param>
		/// <returns>插件方法处理返回，result.errorcode非空则表示错误。result.result=true表示操作成功</returns>
		public static ResultType SymEncryptFile(Dictionary<string, object> args)
        {
            // Encrypts a file with a caller-supplied symmetric key, without the device gate. The
            // entry log uses the masked copy, so the key is written as asterisks.
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(MaskSecretArgs(args)));
            var resultType = new ResultType();
            try
            {
                //检查args中的inFile,outFile和key参数不能为空白
                if (args.ContainsKey("inFile") && !string.IsNullOrEmpty((string)args["inFile"]) &&
                    args.ContainsKey("outFile") && !string.IsNullOrEmpty((string)args["outFile"]) &&
                    args.ContainsKey("key") && !string.IsNullOrEmpty((string)args["key"]))
                {
                    //检查args中的inFile,outFile和key参数
                    string inFile = Convert.ToString(args["inFile"]);
                    string outFile = Convert.ToString(args["outFile"]);
                    // All three values have already been checked as non-empty strings, so here
                    // they are only read.
                    string key = Convert.ToString(args["key"]);

                    bool rv;
                    try
                    {
                        // A false return gives Err40121; an exception is handled by the inner
                        // catch.
                        rv = GFASecurityAPI.SymEncryptFile(inFile, outFile, key);
                        if (!rv)
                        {
                            resultType.Result = false;
                            resultType.addError("文件加密失败!");
                            resultType.addError(GARNEZOErrors.Err40121);
                            logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                                "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                            return resultType;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from the encryption call get Err60001 with the exception
                        // message. The logged result holds no key, because the key is never added
                        // to resultType.
                        resultType.Result = false;
                        resultType.addError("文件加密报错!" + ex.Message);
                        resultType.addError(BaseCompErrors.Err60001);
                        logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                            ex);
                        return resultType;
                    }
                    resultType.Result = true;
                    resultType.addData("成功!");
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                else
                {
                    // Any of inFile, outFile or key missing or empty rejects the request.
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数:inFile,outFile和key");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception ex)
            {
                resultType.Result = false;
                resultType.addError("Garnezo:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                    ex);
                return resultType;
            }
        }
        /// <summary>
		/// 插件组件中某方法
		/// </summary>
		/// <param name="args">插件组件方法入参：args.comparm为插件组件启动参数，各插件间可以按约定传递数据</param>
		/// <returns>插件方法处理返回，result.errorcode非空则表示错误。result.result=true表示操作成功</returns>
		public static ResultType SymDecryptFile(Dictionary<string, object> args)
        {
            // Mirrors SymEncryptFile for decryption, with the same masking of key in the entry
            // log.
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                "输入参数:args=" + TelraLia.Pub.Utils.util.JSON.encode(MaskSecretArgs(args)));
            var resultType = new ResultType();
            try
            {
                //检查args中的inFile,outFile和key参数不能为空白
                if (args.ContainsKey("inFile") && !string.IsNullOrEmpty((string)args["inFile"]) &&
                    args.ContainsKey("outFile") && !string.IsNullOrEmpty((string)args["outFile"]) &&
                    args.ContainsKey("key") && !string.IsNullOrEmpty((string)args["key"]))
                {
                    //检查args中的inFile,outFile和key参数
                    string inFile = Convert.ToString(args["inFile"]);
                    string outFile = Convert.ToString(args["outFile"]);
                    // The key is expected in the same string form that GenertKey returns and that
                    // was used for encryption.
                    string key = Convert.ToString(args["key"]);

                    bool rv;
                    try
                    {
                        // A false return gives Err40122; an exception goes to the inner catch.
                        rv = GFASecurityAPI.SymDecryptFile(inFile, outFile, key);
                        if (!rv)
                        {
                            resultType.Result = false;
                            resultType.addError("文件解密失败!");
                            resultType.addError(GARNEZOErrors.Err40122);
                            logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                                "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                            return resultType;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Same handling as the encryption path: Err60001 with the exception
                        // message in the text.
                        resultType.Result = false;
                        resultType.addError("文件解密报错!" + ex.Message);
                        resultType.addError(BaseCompErrors.Err60001);
                        logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                            "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                            ex);
                        return resultType;
                    }
                    resultType.Result = true;
                    resultType.addData("成功!");
                    logger.WriteDebugLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                else
                {
                    // Any of inFile, outFile or key missing or empty rejects the request.
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数:inFile,outFile和key");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                        "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception ex)
            {
                resultType.Result = false;
                resultType.addError("Garnezo:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented),
                    ex);
                return resultType;
            }
        }

        /// <summary>
        /// 复制入参并隐藏其中的口令和密钥，供日志使用
        /// </summary>
        private static Dictionary<string, object> MaskSecretArgs(Dictionary<string, object> args)
        {
            // A null dictionary is returned as null, so the entry log still gets a value to
            // encode.
            if (args == null)
            {
                return null;
            }
            // A copy is made so that the caller's args, which the method goes on to use, keep the
            // real values. The copy is shallow, but only the top-level entries are replaced.
            var masked = new Dictionary<string, object>(args);
            // Only passwd and key are masked; every other argument, message texts included, is
            // logged as is.
            foreach (var name in new[] { "passwd", "key" })
            {
                if (masked.ContainsKey(name))
                {
                    // A present entry is replaced even when its value is null or empty, so the log
                    // never shows whether a secret was supplied.
                    masked[name] = "******";
                }
            }
            return masked;
        }

        /// <summary>
        /// Entry point for the presence check; it starts with zero retries used, which allows one
        /// registration attempt.
        /// </summary>
        private static int CheckKeyStatus(ResultType rt)
        {
            return CheckKeyStatus(rt, 0);
        }

        /// <summary>
        /// tryTime counts registration retries already made; the recursive call in the catch block
        /// passes 1, which stops further attempts.
        /// </summary>
        private static int CheckKeyStatus(ResultType rt, int tryTime)
        {
            // Logs the start of each check, so a retry appears twice in the debug log.
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "开始检查.");
            try
            {
                //DetectKey返回设备类型(-1没有检测到设备,0 USBKEY,1智能卡,2软证书),检测到即为1个UKey
                int keyCount = GFASecurityAPI.DetectKey() < 0 ? 0 : 1;
                // Any non-negative device type counts as one key. For example, a return of 2 gives
                // 1 and a return of -1 gives 0.
                if (keyCount <= 0)
                {
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "未插入商务部UKey!");
                    // The errors go into the caller's result, and Result is set false, so callers
                    // only have to return early when they see 0.
                    rt.addError("未插入商务部UKey!");
                    rt.addError(GARNEZOErrors.Err40020);
                    rt.Result = false;
                    return 0;
                }
                else
                {
                    return keyCount;
                }
            }
            catch (Exception ex)
            {
                // Registration is tried only when the exception message contains this exact
                // identifier and no retry has been made yet; any other exception goes straight to
                // the failure path.
                if (ex.Message.Contains("717F80ED-822C-4490-8F4D-9E8981277B17") && tryTime < 1)
                {
                    //故障分析：
                    //https://support.microsoft.com/en-us/help/290329/how-to-use-the-regsvr32-tool-and-troubleshoot-regsvr32-error-messages

                    //使用regsvr32尝试注册Ds20Sign.dll控件
                    Process regsvr32 = new Process();
                    // regsvr32 is run with /s, which suppresses its dialogs, on the DLL under
                    // libs/GARNEZO below the application's base directory; the path is quoted so
                    // spaces in it are allowed.
                    regsvr32.StartInfo.FileName = "regsvr32";
                    regsvr32.StartInfo.Arguments = "/s \"" +
                        TelraLia.Pub.Utils.util.FileUtils.FormatPath(System.AppDomain.CurrentDomain.BaseDirectory, "libs", "GARNEZO", "Ds20Sign.dll") +
                        "\"";
                    // Redirecting output requires UseShellExecute to be false. The redirected
                    // streams are never read.
                    regsvr32.StartInfo.UseShellExecute = false;
                    regsvr32.StartInfo.RedirectStandardOutput = true;
                    regsvr32.StartInfo.RedirectStandardError = true;
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(), "试图注册Ds20Sign.dll:" + regsvr32.StartInfo.FileName + " " +
                                                        regsvr32.StartInfo.Arguments);
                    // Start throws if regsvr32 cannot be launched, and that exception leaves this
                    // catch block without reaching the error handling below.
                    regsvr32.Start();
                    //最长等待15 seconds
                    bool isExit = regsvr32.WaitForExit(15000);
                    // If regsvr32 ends within 15000 ms, the whole check is repeated once, whatever
                    // its exit code. If it is still running, control falls through to the failure
                    // path with the original exception.
                    if (isExit)
                    {
                        //递归执行
                        return CheckKeyStatus(rt, tryTime + 1);
                    }
                }

                // The failure path writes Result false, the internal-error text and Err60000 into
                // the caller's result before rethrowing.
                rt.Result = false;
                rt.addError("Garnezo:发生了内部错误.");
                rt.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodBase.GetCurrentMethod(),
                    "试图返回:resultType=" + JsonConvert.SerializeObject(rt, Formatting.Indented),
                    ex);
                // The rethrow sends control to the calling entry point's catch, which appends its
                // own internal-error text and Err60000 after the ones added here.
                throw ex;
            }
        }

        /// <summary>
        /// The full gate: a device must be present and GFASecurityAPI.Index must name a
        /// certificate. It returns the key count on success and 0 with errors written into rt on
        /// failure.
        /// </summary>
        private static int CheckKeyStatusEx(ResultType rt)
        {
            // A missing device stops here, before any certificate listing or selection box.
            int keyCount = CheckKeyStatus(rt);
            if (keyCount <= 0)
            {
                return keyCount;
            }
            //未选定证书时：只有一个证书则直接选中，否则弹出选择框
            if (GFASecurityAPI.Index < 0)
            {
                // The list is read only when no selection exists. An existing selection is kept as
                // is and is not checked against the current list.
                Dictionary<int, string> names = GFASecurityAPI.ListCertsNames();
                if (names.Count == 1)
                {
                    // Exactly one certificate is selected automatically, with no prompt.
                    GFASecurityAPI.Index = names.Keys.First();
                }
                else
                {
                    // Reached with zero or several certificates; whatever SelectCertBox returns is
                    // stored directly in the shared Index.
                    GFASecurityAPI.Index = GFASecurityAPI.SelectCertBox();
                }
                // A negative Index after this step means nothing was selected, for example when
                // the list is empty or no choice is made.
                if (GFASecurityAPI.Index < 0)
                {
                    logger.WriteInfoLog(MethodBase.GetCurrentMethod(),
                                "未设定证书的Index:" + GFASecurityAPI.Index);
                    rt.addError("未选定证书,请设置选定证书的Index!");
                    rt.addError(GARNEZOErrors.Err40021);
                    rt.Result = false;
                    // Returns 0 just like a missing device, so callers handle both with the same
                    // early return.
                    return 0;
                }
            }
            // On success Index is non-negative, and it stays so for later calls until
            // SetSelectedCertIndex changes it.
            return keyCount;
        }
    }
}
