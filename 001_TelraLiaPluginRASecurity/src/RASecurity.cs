/*
 * Exposes card-reader and smart-card operations as static methods. Each takes a string-keyed
 * argument dictionary and returns a ResultType holding a Result flag, data items and error items.
 * Many methods branch on an optional oprType: 1, the default, calls UserCpuCardAPI RA_ functions,
 * while any other value opens the card with CertUpdateApI.APP_InitCpuCard, calls the APP_
 * equivalent and usually closes it afterwards. Native calls return a uint where 0 means success,
 * and any other code goes to one of three error builders that choose a readable message and add a
 * tagged code. Two wrappers verify a supplied passwd before running a callback.
 */
using TelraLia.Pub.Config;
using TelraLia.Pub.Utils.entity;
using TelraLia.Pub.Utils.helper;
using TelraLia.Pub.Utils.util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Net;
using System.IO;
using TelraLia.Plugin.Pub.Base.template;
using System.Diagnostics;
using TelraLia.Pub.BaseComponent.component;
using TelraLia.Plugin.Cus.Security;

namespace TelraLia.Plugin.RA.Security
{
    /// <summary>
    /// Holds no state apart from the shared logger, and every public method builds its own
    /// ResultType, so results are never shared between calls. The card session behind the native
    /// APIs is shared, though. That makes the order of open, verify, act and close calls inside
    /// each method significant, and one method can leave the card open for the next.
    /// </summary>
    public class RASecurity
    {
        /// <summary>
        /// One static logger is used by every method here, the error builders included, so all
        /// entries of this class go to the same named log regardless of which route produced them.
        /// </summary>
        private static LoggerHelper logger = new LoggerHelper("RACtrlAPI");

        /// <summary>
        /// 检查 903读卡器是否插入（白色410设备:0：已经插入;1:检测但未插入;2:未检测）
        /// </summary>
        public static ResultType Is903Reader(Dictionary<string, object> args)
        {
            // Runs through BaseTemplate.CheckArgsInvoike with only the logger, args and callback,
            // so the outcome is decided by the Is903Reader status inside the callback rather than
            // by any argument.
            return BaseTemplate.CheckArgsInvoike(logger, args, (ref ResultType resultType) =>
            {
                // Is903Reader returns an int status. The values 0 and 1 are handled as completed
                // probes. Any other value is a failed probe, and that raw value is appended to the
                // result as a second error item.
                int ret = UserCpuCardAPI.Is903Reader();
                //安证控件白色410和蓝色湖商510读卡器返回值不一样,湖商返回值只有0和1
                if (0 == ret) // 工作成功，安证控件410设备：0：已经插入
                {
                    // The data string is the inverse of the raw code. Raw 0 (reader present) is
                    // reported as Result true with data "1", and raw 1 as Result false with data
                    // "0". Callers reading the data item must test for "1", not for the native 0.
                    resultType.Result = true;
                    resultType.addData("1");
                    return resultType;
                }
                else if (1 == ret)// 工作成功，安证控件410设备：1:检测但未插入
                {
                    // Result false here carries no error item, only the "0" data item. Callers can
                    // tell this case apart from the branch below by the absence of errors, not by
                    // the Result flag.
                    resultType.Result = false;
                    resultType.addData("0");
                    logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "未插入白色903读卡器，或插了白色903读卡器但打开卡失败！或者插入的是其他类型设备！试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Newtonsoft.Json.Formatting.Indented));
                    
                    return resultType;
                }
                else//工作失败返回错误值
                {
                    // For an unexpected status such as -1, two error items are added, the message
                    // text first and then the raw int, and no data item is set.
                    resultType.Result = false;
                    resultType.addError("未插入白色903读卡器，或插了白色903读卡器但打开卡失败！或者插入的是其他类型设备！");
                    resultType.addError(ret);
                    logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "未插入白色903读卡器，或插了白色903读卡器但打开卡失败！或者插入的是其他类型设备！试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Newtonsoft.Json.Formatting.Indented));
                    return resultType;
                }
            });
        }

        /// <summary>
        /// 验证密码并且返回用户信息
        /// </summary>
        public static ResultType VerifyPinAndGetCardUserInfo(Dictionary<string, object> args)
        {
            // The args dictionary carries a PIN on this path, so only a placeholder string is
            // logged instead of args.encode().
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=\"[隐私信息,不予显示]\"");
            ResultType resultType = new ResultType();
            // A missing readertype key yields an empty string, which falls into the else branch
            // below. The value is trimmed, so " 1 " still selects the first branch, but "01" does
            // not.
            string readerType = args.ContainsKey("readertype") ? Convert.ToString(args["readertype"]).Trim() : string.Empty;
            if(readerType== "1")//新盾104类设备
            {
                // readertype "1" takes the RA_ route: the password is checked with RA_verifyPassWD
                // and the card is read with RA_getItemUserInfo.
                resultType = getItemUserInfoBypin(args);
            }
            else if(readerType== "0")//白色，蓝色设备
            {
                // readertype "0" takes the Spc route, which creates and clears its own environment
                // around the PIN check and the read.
                resultType = getGetCardUserInfo(args);
            }
            else
            {
                // Any other readertype, including a missing key, fails with Err50000 before any
                // device call is made.
                resultType.Result = false;
                resultType.addError("读卡器类型错误");
                resultType.addError(BaseCompErrors.Err50000);
                logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:args=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return resultType;
            }

            // Both sub-methods already log their own return value, so the combined result is
            // logged a second time here, at info level.
            logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:args=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
            return resultType;

        }

        /// <summary>
        /// Spc route for readertype "0". It runs SpcInitEnvEx, then an optional SpcVerifyPIN, then
        /// SpcGetCardUserInfo, then SpcClearEnv. Each later step needs the environment the first
        /// call created. Every return path after the init call invokes SpcClearEnv exactly once,
        /// including the init failure itself. Failures are formatted by Spc_createErrResultType, so
        /// their codes carry the "Err:Custom" tag rather than "Err:RA".
        /// </summary>
        private static ResultType getGetCardUserInfo(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=\"[隐私信息,不予显示]\"");

            //初始化卡环境,HID,白色
            uint errCode = UserCpuCardAPI.SpcInitEnvEx();
            if (errCode != 0)
            {
                // The environment is cleared even when init fails. SPC failures use
                // Spc_createErrResultType.
                UserCpuCardAPI.SpcClearEnv();
                return Spc_createErrResultType(errCode);
            }

            // The data dictionary records whether a PIN was supplied and whether it verified. It
            // becomes the second data item on success and an extra error item on failure, so
            // callers can tell a PIN failure from a read failure by its contents.
            ResultType resultType = new ResultType();
            Dictionary<string, object> data = new Dictionary<string, object>();

            //验证用户卡口令
            string userPin = args.ContainsKey("userpin") ? Convert.ToString(args["userpin"]).Trim() : string.Empty;
            // An absent or whitespace-only userpin skips verification entirely, and the card is
            // still read. In that case hasUserPIN is false, VerifyPINSuccess is never set, and the
            // message explains that no PIN was checked.
            if (!string.IsNullOrEmpty(userPin))
            {
                data["hasUserPIN"] = true;
                // SpcVerifyPIN works inside the environment set up by SpcInitEnvEx, so it has to
                // stay after the init check above.
                errCode = UserCpuCardAPI.SpcVerifyPIN(userPin);
                if (errCode == 0)
                {
                    data["VerifyPINSuccess"] = true;
                    data["message"] = "用户密码验证成功.";
                }
                else
                {
                    data["VerifyPINSuccess"] = false;
                    data["message"] = "用户验证密码失败.";
                    logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "用户验证密码失败!");
                    // The environment is cleared first and the error formatted afterwards. For
                    // lock-out codes the formatter reads the card again through the RA_ API via
                    // GetErrorMsg.
                    UserCpuCardAPI.SpcClearEnv();
                    // The new ResultType from the builder replaces the local one. The data
                    // dictionary is then attached as an error item, so the reported errors are the
                    // message, the "Err:Custom" code and the PIN dictionary, in that order.
                    resultType = Spc_createErrResultType(errCode);
                    resultType.addError(data);
                    logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:args=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            else
            {
                data["hasUserPIN"] = false;
                data["message"] = "未传用户卡密码,未验证密码.";
            }

            //调用客户端API:SPC_GetCardUserInfo
            string strXMLBuffer;
            // strXMLBuffer receives the user information text. It is only used when this call
            // returns 0, and on failure the environment is cleared and the text is dropped.
            errCode = UserCpuCardAPI.SpcGetCardUserInfo(out strXMLBuffer);
            if (errCode != 0)
            {
                UserCpuCardAPI.SpcClearEnv();
                resultType = Spc_createErrResultType(errCode);
                resultType.addError(data);
                logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:args=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return resultType;
            }

            // The clear call is checked on the success path too. A non-zero code here discards the
            // user information just read and reports the clear failure instead, with the PIN
            // dictionary attached.
            errCode = UserCpuCardAPI.SpcClearEnv();
            if (errCode != 0)
            {
                resultType = Spc_createErrResultType(errCode);
                resultType.addError(data);
                logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:args=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return resultType;
            }

            // A successful result has two data items in this order: the user information string,
            // then the data dictionary. Callers index them by position.
            resultType.Result = true;
            resultType.addData(strXMLBuffer);
            resultType.addData(data);
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:args=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
            return resultType;
        }

        /// <summary>
        /// 验证密码并且返回用户信息
        /// </summary>
        public static ResultType getItemUserInfoBypin(Dictionary<string, object> args)
        {
            //调用客户端API:RA_getItemUserInfo
            ResultType resultType = new ResultType();
            // RA route for readertype "1". No open or init call is made here, so the card state is
            // whatever the RA_ API currently holds. Any exception, for example from Convert on a
            // non-convertible userpin, becomes an Err60000 result with the "RA:" internal-error
            // text.
            try
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                //验证用户卡口令
                string userPin = args.ContainsKey("userpin") ? Convert.ToString(args["userpin"]).Trim() : string.Empty;
                // As on the Spc route, an empty or whitespace-only userpin skips verification and
                // the user information is still read.
                if (!string.IsNullOrEmpty(userPin))
                {
                    data["hasUserPIN"] = true;
                    // RA_verifyPassWD failure closes the card before the error is formatted. A
                    // failed close is only logged at debug level, and the verification code, not
                    // the close code, is the one reported.
                    uint errCode = UserCpuCardAPI.RA_verifyPassWD(userPin);
                    if (errCode == 0)
                    {
                        data["VerifyPINSuccess"] = true;
                        data["message"] = "用户密码验证成功.";
                    }
                    else
                    {
                        //兼容RA_verifyPassWD失败后，需要关闭卡
                        uint closeErrCode = UserCpuCardAPI.RA_CloseCpuCard();
                        if (closeErrCode != 0)
                        {
                            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "RA_验证密码失败后，关卡失败!错误代码:" + closeErrCode + "错误信息:" + UserCpuCardAPI.RA_GetErrMsg(closeErrCode));
                        }


                        data["VerifyPINSuccess"] = false;
                        data["message"] = "用户验证密码失败.";
                        logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "用户验证密码失败!");
                        // createErrResultType rewrites codes whose text contains 5230 into 52300
                        // and appends a remaining-tries note. A wrong PIN can therefore surface as
                        // that message, with the tag "Err:RA52300".
                        resultType = createErrResultType(errCode);
                        resultType.addError(data);
                        logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:args=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                }
                else
                {
                    data["hasUserPIN"] = false;
                    data["message"] = "未传用户卡密码,未验证密码.";
                }

                //调用客户端API:RA_getItemUserInfo

                string userInfo;
                // On a read failure only the bare error result is returned. Unlike the
                // verify-failure branch above, the dictionary with the PIN outcome is not
                // attached, and the card is not closed here.
                uint errCode2 = UserCpuCardAPI.RA_getItemUserInfo(out userInfo);
                if (errCode2 != 0)
                {
                    return createErrResultType(errCode2);
                }

                // The success result has the same shape as on the Spc route: the user information
                // string first, then the PIN dictionary.
                resultType.Result = true;
                resultType.addData(userInfo);
                resultType.addData(data);
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:args=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return resultType;
            }
            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
        }

        /// <summary>
        /// 获取安证的JavaScript控件的版本
        /// </summary>
        public static ResultType GetOcxVersion(Dictionary<string, object> args)
        {
            // Reads the control version through RA_GetVersion, with no card access. The version
            // string is added to the result as its data item.
            return BaseTemplate.CheckArgsInvoike(logger, args, (ref ResultType resultType) =>
            {
                //调用客户端API:RA_GetVersion
                string ret = UserCpuCardAPI.RA_GetVersion();
                if (string.IsNullOrEmpty(ret))
                {
                    resultType.Result = false;
                    resultType.addError("RA:获取控件版本错误!");
                    resultType.addError(BaseCompErrors.Err60000);
                }
                resultType.Result = true;
                resultType.addData(ret);
                return resultType;
            });
        }

        /// <summary>
        /// 打开卡
        /// </summary>
        public static ResultType InitCpuCard(Dictionary<string, object> args)
        {
            // Opens the card through RA_InitCpuCard and returns the text "成功!" as data. No other
            // method here calls RA_InitCpuCard, and RA_CloseCpuCard is otherwise called only after
            // a failed password check. Sequences of RA_ calls therefore rely on these two methods
            // for opening and closing the session.
            return BaseTemplate.CheckArgsInvoike(logger, args, (ref ResultType resultType) =>
            {
                logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "打开卡。");
                //调用客户端API:RA_InitCpuCard
                uint errCode = UserCpuCardAPI.RA_InitCpuCard();
                if (errCode != 0)
                {
                    // A non-zero open code is turned into a failed result by createErrResultType.
                    // That result replaces the callback's own ResultType as the return value.
                    return createErrResultType(errCode);
                }

                resultType.Result = true;
                resultType.addData("成功!");
                return resultType;
            });

        }

        /// <summary>
        /// 关卡
        /// </summary>
        public static ResultType CloseCpuCard(Dictionary<string, object> args)
        {
            // Counterpart of InitCpuCard. A non-zero close code is reported through
            // createErrResultType like any other RA_ failure, and on success the data item is
            // "成功!".
            return BaseTemplate.CheckArgsInvoike(logger, args, (ref ResultType resultType) =>
            {
                logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "关闭卡。");
                //调用客户端API:RA_CloseCpuCard
                uint errCode = UserCpuCardAPI.RA_CloseCpuCard();
                if (errCode != 0)
                {
                    return createErrResultType(errCode);
                }

                resultType.Result = true;
                resultType.addData("成功!");
                return resultType;
            });

        }

        /// <summary>
        /// 从卡中取出安证的卡内系统ID
        /// </summary>
        public static ResultType GetCardIDFromCard(Dictionary<string, object> args)
        {
            // Unlike the password methods, this one logs the full args through args.encode(),
            // because its only argument is the reader number.
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=" + args.encode());
            ResultType resultType = new ResultType();
            try
            {
                // lReader must be present, and its value must convert with Convert.ToInt32. A
                // value such as "abc" throws and ends in the Err60000 catch, not in the Err50000
                // branch below, which only covers a missing key.
                if (args.ContainsKey("lReader"))
                {
                    // 获得必要参数
                    int lReader = Convert.ToInt32(args["lReader"]);
                    string cardId;
                    // RA_GetCardIDFromCard writes the card ID through the out parameter. On
                    // success that string is the only data item, and on failure it is ignored.
                    uint errCode = UserCpuCardAPI.RA_GetCardIDFromCard(lReader, out cardId);
                    if (errCode != 0)
                    {
                        return createErrResultType(errCode);
                    }
                    resultType.Result = true;
                    resultType.addData(cardId);
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                else
                {
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数:" + "lReader");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
        }

        /// <summary>
        ///  取加密卡类型
        /// </summary>
        public static ResultType GetGetICCType(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=" + args.encode());
            ResultType resultType = new ResultType();
            try
            {
                // Same lReader rule as GetCardIDFromCard: a missing key gives Err50000, and a
                // non-numeric value gives Err60000 through the catch.
                if (args.ContainsKey("lReader"))
                {
                    // 获得必要参数
                    int lReader = Convert.ToInt32(args["lReader"]);
                    uint cardType;
                    uint errCode = UserCpuCardAPI.RA_GetICCType(lReader, out cardType);
                    if (errCode != 0)
                    {
                        return createErrResultType(errCode);
                    }
                    resultType.Result = true;
                    // The card type comes back as a uint and is returned as its decimal string, so
                    // an out value of 3 becomes the data item "3".
                    resultType.addData(cardType.ToString());
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                else
                {
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数:" + "lReader");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
        }

        /// <summary>
        ///  取卡内签名证书证书号
        /// </summary>
        public static ResultType GetUserCertID(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=" + args.encode());
            ResultType resultType = new ResultType();
            // oprType starts at 1, so a call without oprType takes the RA_ route and the finally
            // below does nothing.
            int oprType = 1;
            try
            {
                if (args.ContainsKey("oprType"))
                {
                    // A non-numeric oprType throws here and leaves oprType at 1. The catch then
                    // reports Err60000, and the finally skips the APP close because oprType is
                    // still 1, although the key is present.
                    oprType = Convert.ToInt32(args["oprType"]);
                }

                // RA route: the signing certificate ID is read directly, with no open call and no
                // lReader argument.
                if (oprType == 1)
                {
                    string certID;
                    uint errCode = UserCpuCardAPI.RA_getUserCertID(out certID);
                    if (errCode != 0)
                    {
                        return createErrResultType(errCode);
                    }
                    resultType.Result = true;
                    resultType.addData(certID);
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }

                //客户端安证控件的shield103版本
                //初始化卡环境
                uint errCode2 = CertUpdateApI.APP_InitCpuCard();
                if (errCode2 != 0)
                {
                    return APP_createErrResultType(errCode2);
                }
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP_打开卡完成");
                string certID2;
                errCode2 = CertUpdateApI.APP_getUserCertID(out certID2);
                if (errCode2 != 0)
                {
                    return APP_createErrResultType(errCode2);
                }
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP_取卡内签名证书的证书号完成");
                resultType.Result = true;
                resultType.addData(certID2);
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return resultType;

            }
            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
            finally
            {
                // Closes the APP card on every exit from the APP route, including the early error
                // returns and exceptions. The RA route never triggers this close, because oprType
                // is 1 there whether or not the key was given.
                if (args.ContainsKey("oprType") && oprType != 1)
                {
                    CertUpdateApI.APP_CloseCpuCard();
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP关卡完成");
                }
            }
        }



        /// <summary>
        /// 取 加密卡加密算法标志（0:国密,1:RSA）
        /// </summary>
        public static ResultType GetCryptAlgo(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=" + args.encode());
            ResultType resultType = new ResultType();
            uint errCode;
            // oprType defaults to 1 as in the other dual-route methods. The declared errCode is
            // used only by the RA branch.
            int oprType = 1;
            try
            {
                if (args.ContainsKey("oprType"))
                {
                    oprType = Convert.ToInt32(args["oprType"]);
                }

                if (oprType == 1)
                {
                    // Only the RA route needs lReader. The APP route below reads the algorithm
                    // flag of the card it opens itself, without a reader number.
                    if (args.ContainsKey("lReader"))
                    {
                        // 获得必要参数
                        int lReader = Convert.ToInt32(args["lReader"]);
                        // The algorithm flag arrives as a uint through an inline out variable and
                        // is returned as its decimal string.
                        errCode = UserCpuCardAPI.RA_GetCryptAlgo(lReader, out uint cryptAlgo);
                        if (errCode != 0)
                        {
                            return createErrResultType(errCode);
                        }
                        resultType.Result = true;
                        resultType.addData(cryptAlgo.ToString());
                        logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    else
                    {
                        resultType.Result = false;
                        resultType.addError("args中必须要包含必要的非空参数:" + "lReader");
                        resultType.addError(BaseCompErrors.Err50000);
                        logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                }

                //客户端安证控件的shield103版本
                //初始化卡环境
                uint errCode2 = CertUpdateApI.APP_InitCpuCard();
                if (errCode2 != 0)
                {
                    return APP_createErrResultType(errCode2);
                }
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP_打开卡完成");
                errCode2 = CertUpdateApI.APP_GetCryptAlgo(out uint appcryptAlgo);
                if (errCode2 != 0)
                {
                    return APP_createErrResultType(errCode2);
                }
                resultType.Result = true;
                resultType.addData(appcryptAlgo.ToString());
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return resultType;

            }
            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
            finally
            {
                // Same close rule as GetUserCertID: only when an oprType other than 1 was
                // supplied.
                if (args.ContainsKey("oprType") && oprType != 1)
                {
                    CertUpdateApI.APP_CloseCpuCard();
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP关卡完成");
                }
            }
        }

        /// <summary>
        /// 验证密码
        /// </summary>
        public static ResultType verifyPassWD(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=\"[隐私信息,不予显示]\"");
            ResultType resultType = new ResultType();
            int oprType = 1;
            try
            {
                if (args.ContainsKey("oprType"))
                {
                    oprType = Convert.ToInt32(args["oprType"]);
                }

                // The (string) cast requires passwd to be a string. A number stored under passwd
                // throws InvalidCastException and ends in the Err60000 catch. A missing, null or
                // empty value falls into the Err50000 branch, for both routes.
                if (args.ContainsKey("passwd") && !string.IsNullOrEmpty((string)args["passwd"]))
                {
                    if (oprType == 1)
                    {
                        // 获得必要参数passwd

                        string passwdNo = Convert.ToString(args["passwd"]);
                        // RA route. On a verification failure the card is closed before the error
                        // result is built. A failed close is only logged, and the verification
                        // code is the one returned.
                        uint errCode = UserCpuCardAPI.RA_verifyPassWD(passwdNo);
                        if (errCode != 0)
                        {
                            //兼容RA_verifyPassWD失败后，需要关闭卡
                            uint errCode2 = UserCpuCardAPI.RA_CloseCpuCard();
                            if (errCode2 != 0)
                            {
                                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "RA_验证密码失败后，关卡失败!错误代码:" + errCode2 + "错误信息:" + UserCpuCardAPI.RA_GetErrMsg(errCode));
                            }
                            return createErrResultType(errCode);
                        }
                        resultType.Result = true;
                        resultType.addData("成功!");
                        logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }

                    //客户端安证控件的shield103版本
                    //初始化卡环境

                    uint errCode3 = CertUpdateApI.APP_InitCpuCard();
                    if (errCode3 != 0)
                    {
                        return APP_createErrResultType(errCode3);
                    }
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP_打开卡完成");

                    string passwdNo3 = Convert.ToString(args["passwd"]);
                    errCode3 = CertUpdateApI.APP_verifyPassWD(passwdNo3);
                    if (errCode3 != 0)
                    {
                        //兼容RA_verifyPassWD失败后，需要关闭卡
                        uint errCode5 = CertUpdateApI.APP_CloseCpuCard();
                        if (errCode5 != 0)
                        {
                            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "RA_APP_验证密码失败后，关卡失败!错误代码:" + errCode5 + "错误信息:" + UserCpuCardAPI.RA_GetErrMsg(errCode3));
                        }
                        return APP_createErrResultType(errCode3);
                    }
                    // On success the result carries the single data item "成功!". The finally block
                    // still closes the APP card, so nothing verified here stays open for a later
                    // call.
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP_验证密码完成");
                    resultType.Result = true;
                    resultType.addData("成功!");
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                else
                {
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数:" + "passwd");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
            finally
            {
                // Runs after both routes but acts only when an oprType other than 1 was supplied,
                // which covers every exit of the APP route, the Err50000 branch included.
                if (args.ContainsKey("oprType") && oprType != 1)
                {
                    CertUpdateApI.APP_CloseCpuCard();
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP关卡完成");
                }
            }

        }



        /// <summary>
        /// 修改口令
        /// </summary>
        public static ResultType changePasswd(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=\"[隐私信息,不予显示]\"");
            ResultType resultType = new ResultType();
            try
            {
                // Both userPWD and newUserPWD must be non-empty strings, and the same (string)
                // casts apply, so non-string values end in the catch. There is no oprType branch,
                // so the change always goes through the RA_ API.
                if (args.ContainsKey("userPWD") && !string.IsNullOrEmpty((string)args["userPWD"]) && args.ContainsKey("newUserPWD") && !string.IsNullOrEmpty((string)args["newUserPWD"]))
                {
                    // 获得必要参数
                    string userPWD = Convert.ToString(args["userPWD"]);
                    string newUserPWD = Convert.ToString(args["newUserPWD"]);
                    // userPWD is passed first and newUserPWD second. No open or verify call
                    // precedes this, so the RA_ session state at this moment is whatever earlier
                    // calls left.
                    uint errCode = UserCpuCardAPI.RA_changePasswd(userPWD, newUserPWD);
                    if (errCode != 0)
                    {
                        return createErrResultType(errCode);
                    }
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "RA_修改口令调用完成");
                    resultType.Result = true;
                    resultType.addData("成功!");
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                else
                {
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数userPWD和newUserPWD");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
        }

        /// <summary>
        /// 解锁
        /// </summary>
        public static ResultType unlockPasswd(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=\"[隐私信息,不予显示]\"");
            // oprType defaults to 1, which selects RA_unlockPasswd. Both routes require the same
            // two non-empty arguments.
            int oprType = 1;
            ResultType resultType = new ResultType();
            try
            {
                if (args.ContainsKey("oprType"))
                {
                    oprType = Convert.ToInt32(args["oprType"]);
                }

                if (args.ContainsKey("unlockPWD") && !string.IsNullOrEmpty((string)args["unlockPWD"]) && args.ContainsKey("newUserPWD") && !string.IsNullOrEmpty((string)args["newUserPWD"]))
                {
                    if (oprType == 1)
                    {
                        // 获得必要参数
                        string unlockPWD = Convert.ToString(args["unlockPWD"]);
                        string newUserPWD = Convert.ToString(args["newUserPWD"]);
                        // unlockPWD is passed first and newUserPWD second, the same order the APP
                        // route uses below.
                        uint errCode = UserCpuCardAPI.RA_unlockPasswd(unlockPWD, newUserPWD);
                        if (errCode != 0)
                        {
                            return createErrResultType(errCode);
                        }
                        logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "RA_解锁调用完成");
                        resultType.Result = true;
                        resultType.addData("成功!");
                        logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }

                    //客户端安证控件的shield103版本
                    //初始化卡环境
                    uint errCode2 = CertUpdateApI.APP_InitCpuCard();
                    if (errCode2 != 0)
                    {
                        return APP_createErrResultType(errCode2);
                    }
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP开卡完成");
                    string unlockPWD2 = Convert.ToString(args["unlockPWD"]);
                    string newUserPWD2 = Convert.ToString(args["newUserPWD"]);
                    errCode2 = CertUpdateApI.APP_unlockPasswd(unlockPWD2, newUserPWD2);
                    if (errCode2 != 0)
                    {
                        return APP_createErrResultType(errCode2);
                    }
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "RA_解锁调用完成");
                    resultType.Result = true;
                    resultType.addData("成功!");
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                else
                {
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数unlockPWD和newUserPWD");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
            finally
            {
                if (args.ContainsKey("oprType") && oprType != 1)
                {
                    CertUpdateApI.APP_CloseCpuCard();
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP关卡完成");
                }
            }

        }


        /// <summary>
        /// 删除所有业务数据。注意:不会删除:11域（系统设备信息);13域（CPU卡工作公钥及签名)
        /// </summary>
        public static ResultType FormatCpuCard(Dictionary<string, object> args)
        {
            // Runs RA_FormatCpuCard through CheckArgsInvoike, with no oprType branch and no
            // password check inside this method. A non-zero code becomes a createErrResultType
            // result.
            return BaseTemplate.CheckArgsInvoike(logger, args, (ref ResultType resultType) =>
            {
                //调用客户端API:RA_FormatCpuCard
                uint errCode = UserCpuCardAPI.RA_FormatCpuCard();
                if (errCode != 0)
                {
                    return createErrResultType(errCode);
                }
                resultType.Result = true;
                resultType.addData("成功!");
                return resultType;
            });
        }

        /// <summary>
        /// 卡初始化
        /// </summary>
        public static ResultType InitMakeCard(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=\"[隐私信息,不予显示]\"");
            ResultType resultType = new ResultType();
            //卡初始化含两种写卡。
            //第一种:写入卡链账户密钥信息,是指:写入6域(卡链账户的签名证书)+7域(卡链账户的加密证书)+8域(卡链账户的加密密钥对)+9域(卡链账户的签名密钥对);写入4域(卡介质国密密钥对)
            //第二种::写入第一种:写入卡链账户密钥信息,是指:写入6域(卡链账户的签名证书)+7域(卡链账户的加密证书)+8域(卡链账户的加密密钥对)+9域(卡链账户的签名密钥对);写入4域(卡介质国密密钥对)
            uint errCode;
            // oprType starts at 1 and clearCardPWD at an empty string. The RA route below accepts
            // the empty password and passes it on, while the APP route rejects a missing or empty
            // raClearCardPWD with Err50000.
            int oprType = 1;
            string clearCardPWD = "";//清卡口令(原始密钥验证口令)
            try
            {
                if (args.ContainsKey("oprType"))
                {
                    oprType = Convert.ToInt32(args["oprType"]);
                }

                if (oprType == 1)
                {
                    // 获得必要参数
                    if (args.ContainsKey("raClearCardPWD") && !string.IsNullOrEmpty((string)args["raClearCardPWD"]))
                    {
                        clearCardPWD = Convert.ToString(args["raClearCardPWD"]);
                    }
                    // pTAC is received but not returned. Only the batch number becomes the data
                    // item, and the same holds for the APP route.
                    errCode = UserCpuCardAPI.RA_InitMakeCard(clearCardPWD, out byte[] pTAC, out string pBatchNumber);
                    if (errCode != 0)
                    {
                        return createErrResultType(errCode);
                    }
                    resultType.Result = true;
                    resultType.addData(pBatchNumber);
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }


                //客户端安证控件的shield103版本
                uint errCode2;
                // On the APP route the password check happens before the card is opened, so a
                // missing raClearCardPWD never touches the device.
                if (args.ContainsKey("raClearCardPWD") && !string.IsNullOrEmpty((string)args["raClearCardPWD"]))
                {
                    clearCardPWD = Convert.ToString(args["raClearCardPWD"]);
                }
                else
                {
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数" + "raClearCardPWD");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }

                errCode2 = CertUpdateApI.APP_InitCpuCard();
                if (errCode2 != 0)
                {
                    return APP_createErrResultType(errCode2);
                }
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP开卡完成");

                // When APP_InitMakeCard fails, the card is closed here before the error is
                // returned. A failed close is logged, and the initialization code is still the one
                // reported.
                errCode2 = CertUpdateApI.APP_InitMakeCard(clearCardPWD, out byte[] pTAC2, out string pBatchNumber2);
                if (errCode2 != 0)
                {
                    uint errCode5 = CertUpdateApI.APP_CloseCpuCard();
                    if (errCode5 != 0)
                    {
                        logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "RA_APP_发卡初始化失败关卡失败!错误代码:" + errCode5 + "错误信息:" + UserCpuCardAPI.RA_GetErrMsg(errCode2));
                    }
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP关卡完成");
                    return APP_createErrResultType(errCode2);
                }
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP卡初始化完成");
                // There is no finally in this method. A successful APP run returns with the card
                // still open, and the card is closed only after an APP_InitMakeCard failure or
                // inside the catch.
                resultType.Result = true;
                resultType.addData(pBatchNumber2);
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return resultType;
            }
            catch (Exception exp)
            {
                // The catch closes the APP card only when an oprType other than 1 was supplied,
                // the same condition the finally blocks of the other methods use.
                if (args.ContainsKey("oprType") && oprType != 1)
                {
                    CertUpdateApI.APP_CloseCpuCard();
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP关卡完成");
                }
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
        }

        /// <summary>
        /// 卡初始化
        /// </summary>
        public static ResultType InitMakeCardAll(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=\"[隐私信息,不予显示]\"");
            ResultType resultType = new ResultType();
            int oprType = 1;
            // algoFlag defaults to 1. A value of 1 selects RA_InitCard or APP_InitCard, and any
            // other value, for example 2 or 0, selects RA_InitMakeCard or APP_InitMakeCard, on
            // both routes.
            int algoFlag = 1;//算法标志（1：国密;2：RSA）

            //卡初始化含两种写卡。
            //第一种:写入卡链账户密钥信息,是指:写入6域(卡链账户的签名证书)+7域(卡链账户的加密证书)+8域(卡链账户的加密密钥对)+9域(卡链账户的签名密钥对);写入4域(卡介质国密密钥对)
            //RA_InitCard
            //第二种::写入第一种:写入卡链账户密钥信息,是指:写入6域(卡链账户的签名证书)+7域(卡链账户的加密证书)+8域(卡链账户的加密密钥对)+9域(卡链账户的签名密钥对);写入4域(卡介质国密密钥对)
            //RA_InitMakeCard
            string clearCardPWD = "";//清卡口令(原始密钥验证口令)
            try
            {
                if (args.ContainsKey("oprType"))
                {
                    oprType = Convert.ToInt32(args["oprType"]);
                }

                //算法标志（1：国密;2：RSA）
                if (args.ContainsKey("algoFlag"))
                {
                    algoFlag = Convert.ToInt32(args["algoFlag"]);
                }

                //16位口令   
                if (args.ContainsKey("raClearCardPWD") && !string.IsNullOrEmpty((string)args["raClearCardPWD"]))
                {
                    clearCardPWD = Convert.ToString(args["raClearCardPWD"]);
                }

                uint errCode5;

                if (oprType == 1)
                {

                    if (algoFlag == 1)//国密
                    {
                        // Both RA branches return the batch number as the only data item and
                        // ignore pTAC. They differ only in which native function is called.
                        errCode5 = UserCpuCardAPI.RA_InitCard(clearCardPWD, out byte[] pTAC, out string pBatchNumber);
                        if (errCode5 != 0)
                        {
                            return createErrResultType(errCode5);
                        }
                        resultType.Result = true;
                        resultType.addData(pBatchNumber);
                        logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    else
                    {
                        errCode5 = UserCpuCardAPI.RA_InitMakeCard(clearCardPWD, out byte[] pTAC, out string pBatchNumber);
                        if (errCode5 != 0)
                        {
                            return createErrResultType(errCode5);
                        }
                        resultType.Result = true;
                        resultType.addData(pBatchNumber);
                        logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                }


                //客户端安证控件的shield103版本
                if (algoFlag == 1)//国密
                {
                    if (args.ContainsKey("raClearCardPWD") && !string.IsNullOrEmpty((string)args["raClearCardPWD"]))
                    {
                        clearCardPWD = Convert.ToString(args["raClearCardPWD"]);

                        uint errCode3 = CertUpdateApI.APP_InitCpuCard();
                        if (errCode3 != 0)
                        {
                            return APP_createErrResultType(errCode3);
                        }
                        logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP开卡完成");
                        // As in InitMakeCard, success leaves the APP card open, because there is
                        // no finally here.
                        errCode3 = CertUpdateApI.APP_InitCard(clearCardPWD, out byte[] pTAC2, out string pBatchNumber);
                        if (errCode3 != 0)
                        {
                            uint errCode7 = CertUpdateApI.APP_CloseCpuCard();
                            if (errCode7 != 0)
                            {
                                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP_InitCard发卡初始化失败关卡失败!错误代码:" + errCode7 + "错误信息:" + UserCpuCardAPI.RA_GetErrMsg(errCode3));
                            }
                            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP关卡完成");
                            return APP_createErrResultType(errCode3);
                        }
                        logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP卡初始化完成");
                        resultType.Result = true;
                        resultType.addData(pBatchNumber);
                        logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    else
                    {
                        resultType.Result = false;
                        resultType.addError("args中必须要包含必要的非空参数" + "raClearCardPWD");
                        resultType.addError(BaseCompErrors.Err50000);
                        logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                }

                // Reached only on the APP route with an algoFlag other than 1. The same password
                // rule applies, followed by APP_InitMakeCard.
                if (args.ContainsKey("raClearCardPWD") && !string.IsNullOrEmpty((string)args["raClearCardPWD"]))
                {
                    clearCardPWD = Convert.ToString(args["raClearCardPWD"]);
                    uint errCode6 = CertUpdateApI.APP_InitCpuCard();
                    if (errCode6 != 0)
                    {
                        return APP_createErrResultType(errCode6);
                    }
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP开卡完成");
                    errCode6 = CertUpdateApI.APP_InitMakeCard(clearCardPWD, out byte[] pTAC3, out string pBatchNumber);
                    if (errCode6 != 0)
                    {
                        // The card is closed after a failed APP_InitMakeCard. A non-zero close
                        // code is only logged, and the initialization code is still returned.
                        uint errCode8 = CertUpdateApI.APP_CloseCpuCard();
                        if (errCode8 != 0)
                        {
                            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "RA_APP_发卡初始化失败关卡失败!错误代码:" + errCode8 + "错误信息:" + UserCpuCardAPI.RA_GetErrMsg(errCode6));
                        }
                        logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP关卡完成");
                        return APP_createErrResultType(errCode6);
                    }
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP卡初始化完成");
                    resultType.Result = true;
                    resultType.addData(pBatchNumber);
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                else
                {
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数" + "raClearCardPWD");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }

            }
            catch (Exception exp)
            {
                // The catch is the only close on an exception path, and like InitMakeCard it
                // applies only when an oprType other than 1 was supplied.
                if (args.ContainsKey("oprType") && oprType != 1)
                {
                    CertUpdateApI.APP_CloseCpuCard();
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP关卡完成");
                }
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
        }


        /// <summary>
        /// 证书申请请求:产生签名证书和加密证书的P10的BASE64或者PEM编码串，供应用系统提交数据分中心申请（含:"-----BEGIN CERTIFICATE REQUEST-----"）
        /// </summary>
        public static ResultType GetPublicKey(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=" + args.encode());
            ResultType resultType = new ResultType();
            int oprType = 1;
            try
            {

                if (args.ContainsKey("oprType"))
                {
                    oprType = Convert.ToInt32(args["oprType"]);
                }

                // RA route. Only pPublicKeyStruct is returned as data, and the raw pPublicKey
                // bytes are dropped.
                if (oprType == 1)
                {
                    //产生共享盾也使用安证的ppc,自研共享盾需传:0x10101
                    ulong pulAlgoFlag = 0x20100;
                    uint errCode = UserCpuCardAPI.RA_GetPublicKey(out byte[] pPublicKey, out string pPublicKeyStruct, pulAlgoFlag);
                    if (errCode != 0)
                    {
                        return createErrResultType(errCode);
                    }
                    resultType.Result = true;
                    resultType.addData(pPublicKeyStruct);
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }

                //产生共享盾也使用安证的ppc,自研共享盾需传:0x10101
                ulong pulAlgoFlag2 = 0x20100;
                // APP route: the card is opened and then closed only if APP_GetPublicKey fails.
                // There is no finally, so a successful call or an exception leaves the card open.
                uint errCode2 = CertUpdateApI.APP_InitCpuCard();
                if (errCode2 != 0)
                {
                    return APP_createErrResultType(errCode2);
                }
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP开卡完成");
                errCode2 = CertUpdateApI.APP_GetPublicKey(out byte[] pPublicKey2, out string pPublicKeyStruct2, pulAlgoFlag2);
                if (errCode2 != 0)
                {
                    uint errCode3 = CertUpdateApI.APP_CloseCpuCard();
                    if (errCode3 != 0)
                    {
                        logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "RA_APP_发卡初始化失败关卡失败!错误代码:" + errCode3 + "错误信息:" + UserCpuCardAPI.RA_GetErrMsg(errCode2));
                    }
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP关卡完成");
                    return APP_createErrResultType(errCode2);
                }
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP卡初始化完成");
                resultType.Result = true;
                resultType.addData(pPublicKeyStruct2);
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return resultType;
            }
            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
        }

        /// <summary>
        /// 产生签名证书和加密证书密钥对，写入8、9域.
        /// </summary>
        public static ResultType GenKeyPair(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=" + args.encode());
            ResultType resultType = new ResultType();
            try
            {
                //产生共享盾也使用安证的ppc,自研共享盾需传:0x10101
                ulong pulAlgoFlag = 0x20100;
                uint errCode = UserCpuCardAPI.RA_GenKeyPair(out byte[] pPublicKey, out string pPublicKeyStruct, pulAlgoFlag);
                if (errCode != 0)
                {
                    return createErrResultType(errCode);
                }
                resultType.Result = true;
                // As in GetPublicKey, only the public-key structure string is returned, and the
                // pPublicKey bytes are not.
                resultType.addData(pPublicKeyStruct);
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return resultType;
            }
            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
        }

        /// <summary>
        ///  写卡.
        /// </summary>
        public static ResultType WriteCpuCard(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=\"[隐私信息,不予显示]\"");
            ResultType resultType = new ResultType();
            int oprType = 1;
            try
            {

                if (args.ContainsKey("oprType"))
                {
                    oprType = Convert.ToInt32(args["oprType"]);
                }

                // All eight keys must be present with non-null values. Empty strings pass, because
                // only null is tested, and Convert.ToString below turns any non-string value into
                // text.
                if (args.ContainsKey("SignCertPEM") && args["SignCertPEM"] != null && args.ContainsKey("EnvCertPEM") && args["EnvCertPEM"] != null && args.ContainsKey("CAEnvKeyPEM") && args["CAEnvKeyPEM"] != null && args.ContainsKey("CASignKeyPEM") && args["CASignKeyPEM"] != null && args.ContainsKey("KmsKeyPEM") && args["KmsKeyPEM"] != null && args.ContainsKey("EnvDataPEM") && args["EnvDataPEM"] != null && args.ContainsKey("CardInfoPEM") && args["CardInfoPEM"] != null && args.ContainsKey("AdminPassWd") && args["AdminPassWd"] != null)
                {
                    // 获得必要参数
                    string SignCertPEM = Convert.ToString(args["SignCertPEM"]);
                    string EnvCertPEM = Convert.ToString(args["EnvCertPEM"]);
                    string CAEnvKeyPEM = Convert.ToString(args["CAEnvKeyPEM"]);
                    string CASignKeyPEM = Convert.ToString(args["CASignKeyPEM"]);
                    string KmsKeyPEM = Convert.ToString(args["KmsKeyPEM"]);
                    string EnvDataPEM = Convert.ToString(args["EnvDataPEM"]);
                    string CardInfoPEM = Convert.ToString(args["CardInfoPEM"]);
                    string AdminPassWd = Convert.ToString(args["AdminPassWd"]);

                    if (oprType == 1)
                    {

                        // The call passes CASignKeyPEM before CAEnvKeyPEM, the reverse of the
                        // order in which they are read above. The APP call below uses the same
                        // order.
                        uint errCode2 = UserCpuCardAPI.RA_WriteCpuCard(SignCertPEM, EnvCertPEM, CASignKeyPEM, CAEnvKeyPEM, KmsKeyPEM, EnvDataPEM, CardInfoPEM, AdminPassWd);
                        if (errCode2 != 0)
                        {
                            return createErrResultType(errCode2);
                        }
                        logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "RA_写卡完成");
                        resultType.Result = true;
                        resultType.addData("成功!");
                        logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;

                    }



                    //客户端安证控件的shield103版本
                    uint errCode3 = CertUpdateApI.APP_WriteCpuCard(SignCertPEM, EnvCertPEM, CASignKeyPEM, CAEnvKeyPEM, KmsKeyPEM, EnvDataPEM, CardInfoPEM, AdminPassWd);
                    if (errCode3 != 0)
                    {
                        return APP_createErrResultType(errCode3);
                    }
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP_写卡完成");
                    resultType.Result = true;
                    resultType.addData("成功!");
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                else
                {
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数" + "SignCertPEM、EnvCertPEM、CAEnvKeyPEM、CASignKeyPEM、KmsKeyPEM、EnvDataPEM、CardInfoPEM、AdminPassWd");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }

            }
            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
            finally
            {
                // Closes the APP card whenever an oprType other than 1 was supplied, including the
                // Err50000 branch, where nothing was written.
                if (args.ContainsKey("oprType") && oprType != 1)
                {
                    CertUpdateApI.APP_CloseCpuCard();
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP关卡完成");
                }
            }
        }

        /// <summary>
        ///  写卡(SignCertPEM、EnvCertPC、EnvDataPEM三参数必填)
        /// </summary>
        public static ResultType WriteCard(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=\"[隐私信息,不予显示]\"");
            ResultType resultType = new ResultType();
            int oprType = 1;
            try
            {
                if (args.ContainsKey("oprType"))
                {
                    oprType = Convert.ToInt32(args["oprType"]);
                }


                // Four values are checked, AdminPassWd included.
                if (args.ContainsKey("SignCertPEM") && args["SignCertPEM"] != null && args.ContainsKey("EnvCertPEM") && args["EnvCertPEM"] != null && args.ContainsKey("EnvDataPEM") && args["EnvDataPEM"] != null && args.ContainsKey("AdminPassWd") && args["AdminPassWd"] != null)
                {
                    // 获得必要参数
                    string SignCertPEM = Convert.ToString(args["SignCertPEM"]);
                    string EnvCertPEM = Convert.ToString(args["EnvCertPEM"]);
                    string EnvDataPEM = Convert.ToString(args["EnvDataPEM"]);
                    string AdminPassWd = Convert.ToString(args["AdminPassWd"]);

                    if (oprType == 1)
                    {

                        // RA route takes SignCertPEM, EnvCertPEM, EnvDataPEM and AdminPassWd in
                        // that order, and the APP call below uses the same order.
                        uint errCode2 = UserCpuCardAPI.RA_WriteCard(SignCertPEM, EnvCertPEM, EnvDataPEM, AdminPassWd);
                        if (errCode2 != 0)
                        {
                            return createErrResultType(errCode2);
                        }
                        logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "RA_写卡完成");
                        resultType.Result = true;
                        resultType.addData("成功!");
                        logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;

                    }


                    //客户端安证控件的shield103版本
                    uint errCode3 = CertUpdateApI.APP_WriteCard(SignCertPEM, EnvCertPEM, EnvDataPEM, AdminPassWd);
                    if (errCode3 != 0)
                    {
                        return APP_createErrResultType(errCode3);
                    }
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP_写卡完成");
                    resultType.Result = true;
                    resultType.addData("成功!");
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                else
                {
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数" + "SignCertPEM、EnvCertPEM、EnvDataPEM、AdminPassWd");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
            finally
            {
                if (args.ContainsKey("oprType") && oprType != 1)
                {
                    CertUpdateApI.APP_CloseCpuCard();
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP关卡完成");
                }
            }
        }

        /// <summary>
        ///  获取当前证书
        /// </summary>
        public static ResultType getServerCert(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=" + args.encode());
            ResultType resultType = new ResultType();
            try
            {
                // 获得必要参数 
                string certName = "server1s.cer";
                if (args.ContainsKey("certName") && !string.IsNullOrEmpty((string)args["certName"]))
                {
                    certName = Convert.ToString(args["certName"]);
                }
                // The out value is a uint, and it is added to the result data as that number, not
                // as text.
                uint errCode = UserCpuCardAPI.RA_getServerCert(certName, out uint certificatePEM);
                if (errCode != 0)
                {
                    return createErrResultType(errCode);
                }
                resultType.Result = true;
                resultType.addData(certificatePEM);
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return resultType;
            }

            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
        }

        /// <summary>
        /// 从卡中读取用户信息
        /// </summary>
        public static ResultType getItemUserInfo(Dictionary<string, object> args)
        {
            // No entry log is written in this method, but the oprType rule is the same as in the
            // other dual-route methods.
            ResultType resultType = new ResultType();
            int oprType = 1;
            try
            {
                if (args.ContainsKey("oprType"))
                {
                    oprType = Convert.ToInt32(args["oprType"]);
                }

                if (oprType == 1)
                {
                    //调用客户端API:RA_getItemUserInfo
                    uint errCode = UserCpuCardAPI.RA_getItemUserInfo(out string xmlUserInfo);
                    if (errCode != 0)
                    {
                        return createErrResultType(errCode);
                    }

                    resultType.Result = true;
                    resultType.addData(xmlUserInfo);
                    return resultType;
                }


                //APP_InitCpuCard
                uint errCode2 = CertUpdateApI.APP_InitCpuCard();
                if (errCode2 != 0)
                {
                    return APP_createErrResultType(errCode2);
                }
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP_打开卡完成");
                //APP_getItemUserInfo
                errCode2 = CertUpdateApI.APP_getItemUserInfo(out string xmlUserInfo2);
                if (errCode2 != 0)
                {
                    return APP_createErrResultType(errCode2);
                }
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP_取卡内的用户信息完成");
                resultType.Result = true;
                resultType.addData(xmlUserInfo2);
                return resultType;
            }

            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
            finally
            {
                if (args.ContainsKey("oprType") && oprType != 1)
                {
                    CertUpdateApI.APP_CloseCpuCard();
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP关卡完成");
                }
            }

        }

        /// <summary>
        /// 从卡中读取用户信息
        /// </summary>
        public static ResultType GetCard2UserInfo(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=" + args.encode());
            ResultType resultType = new ResultType();
            int oprType = 1;
            try
            {
                if (args.ContainsKey("oprType"))
                {
                    oprType = Convert.ToInt32(args["oprType"]);
                }

                if (oprType == 1)
                {
                    //调用客户端API:RA_GetCard2UserInfo
                    //白色903读卡器，卡II用户卡，大写直接调用
                    uint errCode = UserCpuCardAPI.RA_GetCard2UserInfo(out string xmlUserInfo);
                    if (errCode != 0)
                    {
                        return createErrResultType(errCode);
                    }

                    resultType.Result = true;
                    resultType.addData(xmlUserInfo);
                    return resultType;

                }


                //客户端安证控件的shield103版本
                //包含打开卡，关卡操作
                uint errCode2 = CertUpdateApI.APP_InitCpuCard();
                if (errCode2 != 0)
                {
                    return APP_createErrResultType(errCode2);
                }
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP_打开卡完成");

                errCode2 = CertUpdateApI.APP_getItemUserInfo(out string xmlUserInfo2);
                if (errCode2 != 0)
                {
                    return APP_createErrResultType(errCode2);
                }
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP_取卡内的用户信息完成");
                resultType.Result = true;
                resultType.addData(xmlUserInfo2);
                return resultType;
            }

            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
            finally
            {
                if (args.ContainsKey("oprType") && oprType != 1)
                {
                    CertUpdateApI.APP_CloseCpuCard();
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP关卡完成");
                }
            }
        }

        /// <summary>
        ///  身份识别服务访问第一步
        /// </summary>
        public static ResultType identifyFirstStep(Dictionary<string, object> args)
        {
            // Goes through RA_AutoVerifyPasswdInvoike without parameter names. The wrapper
            // verifies passwd when one is given, and the callback checks strInputDecodePEM itself.
            // The callback's own try turns exceptions inside it into Err60000 with the "RA:" text,
            // before the wrapper's catch can see them.
            return RA_AutoVerifyPasswdInvoike(logger, args, (ref ResultType resultType) =>
            {
                try
                {

                    // 获得必要参数
                    if (args.ContainsKey("strInputDecodePEM") && !string.IsNullOrEmpty((string)args["strInputDecodePEM"]))
                    {
                        string strInputDecodePEM = Convert.ToString(args["strInputDecodePEM"]);
                        // Three outputs come back through out parameters. They are returned as
                        // data items in the order signed data, certificate PEM, certificate serial
                        // number, and callers index them by position.
                        uint errCode = UserCpuCardAPI.RA_identifyFirstStep(strInputDecodePEM, out string userCertPEM, out string userSignData, out string userSignCertSN);
                        if (errCode != 0)
                        {
                            // The error result replaces the wrapper-supplied ResultType; the
                            // wrapper returns whatever the callback returns.
                            return createErrResultType(errCode);
                        }
                        resultType.Result = true;
                        resultType.addData(userSignData);
                        resultType.addData(userCertPEM);
                        resultType.addData(userSignCertSN);
                        logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }
                    else
                    {
                        resultType.Result = false;
                        resultType.addError("args中必须要包含必要的非空参数:" + "strInputDecodePEM");
                        resultType.addError(BaseCompErrors.Err50000);
                        logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                        return resultType;
                    }

                }
                catch (Exception exp)
                {
                    resultType.Result = false;
                    resultType.addError("RA:发生了内部错误.");
                    resultType.addError(BaseCompErrors.Err60000);
                    logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                    return resultType;
                }
            });
        }

        /// <summary>
        /// 获取设备类型（1002:ISPKI_DEVTYPE_PPC,2001:ISPKI_DEVTYPE_HSM,5001:ISPKI_DEVTYPE_CSP,5002:ISPKI_DEVTYPE_CIF,1100:SPC_DEVTYPE_CMB_TEST,1101:SPC_DEVTYPE_ZSPC_CMB,1102:SPC_DEVTYPE_TWO_ZSPC）
        /// </summary>
        public static ResultType GetDevType(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=" + args.encode());
            ResultType resultType = new ResultType();
            // devType is declared once and filled by whichever route runs, then returned as its
            // decimal string.
            uint devType;
            int oprType = 1;
            try
            {
                if (args.ContainsKey("oprType"))
                {
                    oprType = Convert.ToInt32(args["oprType"]);
                }

                if (oprType == 1)
                {
                    uint errCode = UserCpuCardAPI.RA_GetDevType(out devType);
                    if (errCode != 0)
                    {
                        return createErrResultType(errCode);
                    }
                    resultType.Result = true;
                    resultType.addData(devType.ToString());
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }


                //APP_InitCpuCard()
                uint errCode3 = CertUpdateApI.APP_InitCpuCard();
                if (errCode3 != 0)
                {
                    return APP_createErrResultType(errCode3);
                }
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP_打开卡完成");
                errCode3 = CertUpdateApI.APP_GetDevType(out devType);
                if (errCode3 != 0)
                {
                    return APP_createErrResultType(errCode3);
                }
                resultType.Result = true;
                resultType.addData(devType.ToString());
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return resultType;
            }
            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
            finally
            {
                if (args.ContainsKey("oprType") && oprType != 1)
                {
                    CertUpdateApI.APP_CloseCpuCard();
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP关卡完成");
                }
            }

        }

        /// <summary>
        /// 局方的秘钥类型（加密算法类型 | 签名算法类型）flag
        /// </summary>
        public static ResultType GetDevAsymAlgoFlag(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=" + args.encode());
            ResultType resultType = new ResultType();
            // The flag is a ulong on both routes and is returned as its decimal string.
            ulong devAsymAlgoFlag;
            int oprType = 1;
            try
            {
                if (args.ContainsKey("oprType"))
                {
                    oprType = Convert.ToInt32(args["oprType"]);
                }

                if (oprType == 1)
                {
                    uint errCode = UserCpuCardAPI.RA_GetDevAsymAlgoFlag(out devAsymAlgoFlag);
                    if (errCode != 0)
                    {
                        return createErrResultType(errCode);
                    }
                    resultType.Result = true;
                    resultType.addData(devAsymAlgoFlag.ToString());
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                else
                {
                    //APP_InitCpuCard()
                    uint errCode3 = CertUpdateApI.APP_InitCpuCard();
                    if (errCode3 != 0)
                    {
                        return APP_createErrResultType(errCode3);
                    }
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP_打开卡完成");
                    errCode3 = CertUpdateApI.APP_GetDevAsymAlgoFlag(out devAsymAlgoFlag);
                    if (errCode3 != 0)
                    {
                        return APP_createErrResultType(errCode3);
                    }
                    resultType.Result = true;
                    resultType.addData(devAsymAlgoFlag.ToString());
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
            finally
            {
                if (args.ContainsKey("oprType") && oprType != 1)
                {
                    CertUpdateApI.APP_CloseCpuCard();
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP关卡完成");
                }
            }

        }

        /// <summary>
        /// 获取局方的SM4对称算法标志和算法支持情况（算法标志 | 算法支持情况）
        /// </summary>
        public static ResultType GetSymAlgoFlag(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=" + args.encode());
            ResultType resultType = new ResultType();
            try
            {
                // RA only, with no oprType branch. The uint flag is returned as its decimal
                // string.
                uint errCode = UserCpuCardAPI.RA_GetSymAlgoFlag(out uint symAlgoFlag);
                if (errCode != 0)
                {
                    return createErrResultType(errCode);
                }
                resultType.Result = true;
                resultType.addData(symAlgoFlag.ToString());
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return resultType;

            }
            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
        }

        /// <summary>
        /// 用安证的秘钥对数据进行SM2签名
        /// 输出参数
        /// pOutData 待签名数据的SM2签名串（Base64编码）
        /// pOutSign 64字节签名串
        /// pOutFlag 填充顺序标志，该参数在a4，b2时需要
        /// 返回值参考
        /// ISP_SUCC
        /// ISP_ERR_NOT_SUPPORT_BY_SELF_BEFORE
        /// RA_ERR_OPEN_CARD
        /// RA_ERR_RESET
        /// RA_ERR_READCARD_USERINFO
        /// </summary>
        public static ResultType DeclareData(Dictionary<string, object> args)
        {
            ResultType resultType = new ResultType();
            int oprType = 1;
            // isGBK defaults to 1. A value of 1 selects RA_DeclareData, and any other value
            // selects RA_DeclareData_u8. The APP route ignores isGBK.
            int isGBK = 1;
            try
            {
                if (args.ContainsKey("oprType"))
                {
                    oprType = Convert.ToInt32(args["oprType"]);
                }

                if (args.ContainsKey("isGBK"))
                {
                    isGBK = Convert.ToInt32(args["isGBK"]);
                }

                // Both routes return the wrapper's result directly. The outer catch therefore only
                // covers exceptions from converting oprType or isGBK.
                if (oprType == 1)
                {
                    // The wrapper verifies passwd first when one is given, and passes "$_inData"
                    // to BaseTemplate.CheckArgs before this callback runs. A failed check returns
                    // before inData is read.
                    return RA_AutoVerifyPasswdInvoike(logger, args, (ref ResultType result) =>
                    {
                        // 获得必要参数inData
                        string inData = Convert.ToString(args["inData"]);
                        string pDest64;
                        byte[] pSignature;
                        string pFillType;
                        uint errCode;
                        if (isGBK == 1)
                        {
                            errCode = UserCpuCardAPI.RA_DeclareData(inData, out pDest64, out pSignature, out pFillType);
                        }
                        else
                        {
                            errCode = UserCpuCardAPI.RA_DeclareData_u8(inData, out pDest64, out pSignature, out pFillType);
                        }

                        if (errCode != 0)
                        {
                            return createErrResultType(errCode);
                        }
                        result.Result = true;
                        // pSignature is produced but not returned. The result data is pDest64
                        // followed by pFillType, and the APP route uses the same shape.
                        result.addData(pDest64);
                        result.addData(pFillType);
                        return result;
                    }, "$_inData");
                }

                //客户端安证控件的shield103版本
                return APP_AutoVerifyPasswdInvoike(logger, args, (ref ResultType result) =>
                {
                    // 获得必要参数inData
                    string inData = Convert.ToString(args["inData"]);
                    uint errCode = CertUpdateApI.APP_DeclareData(inData, out string pDest64, out byte[] pSignature, out string pFillType);
                    if (errCode != 0)
                    {
                        return APP_createErrResultType(errCode);
                    }
                    result.Result = true;
                    result.addData(pDest64);
                    result.addData(pFillType);
                    return result;
                }, "$_inData");
            }
            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
        }

        /// <summary>
        /// 签名:903读卡器走安证控件签名，其他设备走客户端签名
        /// </summary>
        public static ResultType SignDataAll(Dictionary<string, object> args)
        {
            ResultType resultType = new ResultType();
            // Chooses the signer from the reader probe: status 0 signs through DeclareData, and
            // any other status signs through CusSecurity.SpcSignDataAsPEM.
            int ret = UserCpuCardAPI.Is903Reader();
            if (ret == 0)
            {
                // Writes isGBK into the caller's own dictionary, so the change is visible after
                // return and forces the RA_DeclareData_u8 variant. oprType is taken from args
                // unchanged.
                args["isGBK"] = 0;
                resultType = DeclareData(args);
                return resultType;
            }
            else if (ret == 1)
            {
                // The result built here is only logged. It is then replaced by the
                // CusSecurity.SpcSignDataAsPEM result, so the "0" data item never reaches the
                // caller.
                resultType.Result = false;
                resultType.addData("0");
                logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "未插入白色903读卡器，或插了白色903读卡器但打开卡失败！或者插入的是其他类型设备！试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                resultType = CusSecurity.SpcSignDataAsPEM(args);
                return resultType;
            }
            else
            {
                // As with status 1, these error items appear only in the log line. The returned
                // value comes entirely from CusSecurity.SpcSignDataAsPEM.
                resultType.Result = false;
                resultType.addError("未插入白色903读卡器，或插了白色903读卡器但打开卡失败！或者插入的是其他类型设备！");
                resultType.addError(ret);
                logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "未插入白色903读卡器，或插了白色903读卡器但打开卡失败！或者插入的是其他类型设备！试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                resultType = CusSecurity.SpcSignDataAsPEM(args);
                return resultType;
            }
        }


        /// <summary>
        /// Shared runner for RA_ operations that need the card password. It runs the optional
        /// parameter check, verifies passwd with RA_verifyPassWD when one is supplied, then calls
        /// the callback with a fresh ResultType and returns what the callback returns. Without
        /// passwd the callback still runs, unverified, after a debug note.
        /// </summary>
        public static ResultType RA_AutoVerifyPasswdInvoike(LoggerHelper logger, Dictionary<string, object> args, TemplateRACallBack callback, params string[] paramNames)
        {
            // Frame 1 is the method that called this wrapper, for example DeclareData, so the
            // later log lines are attributed to that method rather than to the wrapper.
            StackTrace stackTrace = new StackTrace(true);
            MethodBase mBase = stackTrace.GetFrame(1).GetMethod();
            // fileContent is read with a (string) cast before the try. When present, its value
            // must be a string.
            if (args.ContainsKey("fileContent") && !string.IsNullOrEmpty((string)args["fileContent"]))
            {
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=消息太大,暂不输出...");
            }
            else
            {
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=\"[隐私信息,不予显示]\"");
            }

            ResultType resultType = new ResultType();
            try
            {
                // The check runs only when parameter names were passed: identifyFirstStep passes
                // none, DeclareData passes "$_inData". On failure, the ResultType filled in by
                // CheckArgs is returned as it is.
                if (paramNames != null && paramNames.Length > 0 && !BaseTemplate.CheckArgs(ref resultType, args, paramNames))
                {
                    logger.WriteDebugLog(mBase, "参数检查失败,试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }

                //验证密码
                if (args.ContainsKey("passwd") && !string.IsNullOrEmpty(Convert.ToString(args["passwd"])))
                {
                    // A failed verification closes the card and returns the verification error.
                    // The callback is not run in that case.
                    uint errCode = UserCpuCardAPI.RA_verifyPassWD(Convert.ToString(args["passwd"]));
                    if (errCode != 0)
                    {
                        //兼容RA_verifyPassWD失败后，需要关闭卡
                        uint errCode2 = UserCpuCardAPI.RA_CloseCpuCard();
                        if (errCode2 != 0)
                        {
                            logger.WriteDebugLog(mBase, "RA_验证密码失败后，关卡失败!错误代码:" + errCode2 + "错误信息:" + UserCpuCardAPI.RA_GetErrMsg(errCode));
                        }
                        return createErrResultType(errCode);
                    }
                    logger.WriteDebugLog(mBase, "RA_验证密码成功.");
                }
                else
                {
                    logger.WriteDebugLog(mBase, "未传递密码,无法验证口令(密码)！");
                }

                // The callback receives resultType by ref, and its return value replaces it.
                // Callbacks here return either that same object or a new one from
                // createErrResultType.
                resultType = callback(ref resultType);
                string jStr = JsonConvert.SerializeObject(resultType, Formatting.Indented);
                // JSON longer than 8192 characters is replaced by a short note in the log only.
                // The returned object is not affected.
                logger.WriteDebugLog(mBase, "试图返回:resultType=" + (jStr.Length > 8192 ? "返回信息太大,暂不予输出." : jStr));
                return resultType;

            }
            catch (Exception exp)
            {
                resultType.Result = false;
                // This internal-error text lacks the "RA:" prefix used everywhere else, so callers
                // matching on that text see a different string from this wrapper.
                resultType.addError("发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(mBase, "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
        }


        /// <summary>
        ///  取 加密卡加密算法标志（0:国密,1:RSA）
        /// </summary>
        public static ResultType AppGetCryptAlgo(Dictionary<string, object> args)
        {
            // APP-only reader for the algorithm flag. The inner finally closes the card on every
            // exit, even when APP_InitCpuCard itself failed.
            return BaseTemplate.CheckArgsInvoike(logger, args, (ref ResultType resultType) =>
            {
                try
                {
                    //初始化卡环境
                    uint errCode = CertUpdateApI.APP_InitCpuCard();
                    if (errCode != 0)
                    {
                        return APP_createErrResultType(errCode);
                    }
                    errCode = CertUpdateApI.APP_GetCryptAlgo(out uint appcryptAlgo);
                    if (errCode != 0)
                    {
                        return APP_createErrResultType(errCode);
                    }
                    resultType.Result = true;
                    resultType.addData(appcryptAlgo.ToString());
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;

                }
                catch (Exception exp)
                {
                    resultType.Result = false;
                    resultType.addError("RA:发生了内部错误.");
                    resultType.addError(BaseCompErrors.Err60000);
                    logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                    return resultType;
                }
                finally
                {
                    CertUpdateApI.APP_CloseCpuCard();
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP关卡完成");
                }
            });
        }

        /// <summary>
        /// 验证密码
        /// </summary>
        public static ResultType AppverifyPassWD(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=\"[隐私信息,不予显示]\"");
            ResultType resultType = new ResultType();
            try
            {
                // There is no finally here. On success the APP card stays open, and it is closed
                // only after a failed APP_verifyPassWD.
                if (args.ContainsKey("passwd") && !string.IsNullOrEmpty((string)args["passwd"]))
                {
                    //包含打开卡，关卡操作
                    // 获得必要参数 passwd
                    uint errCode = CertUpdateApI.APP_InitCpuCard();
                    if (errCode != 0)
                    {
                        return APP_createErrResultType(errCode);
                    }
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP_打开卡完成");

                    string passwdNo = Convert.ToString(args["passwd"]);
                    // Verification happens inside the session just opened by APP_InitCpuCard, so
                    // the open must stay before this call.
                    errCode = CertUpdateApI.APP_verifyPassWD(passwdNo);
                    if (errCode != 0)
                    {
                        //兼容RA_verifyPassWD失败后，需要关闭卡
                        uint errCode2 = CertUpdateApI.APP_CloseCpuCard();
                        if (errCode2 != 0)
                        {
                            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "RA_APP_验证密码失败后，关卡失败!错误代码:" + errCode2 + "错误信息:" + UserCpuCardAPI.RA_GetErrMsg(errCode));
                        }
                        return APP_createErrResultType(errCode);
                    }
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP_验证密码完成");
                    resultType.Result = true;
                    resultType.addData("成功!");
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                else
                {
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数:" + "passwd");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
        }

        /// <summary>
        /// 解锁
        /// </summary>
        public static ResultType AppunlockPasswd(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=\"[隐私信息,不予显示]\"");
            ResultType resultType = new ResultType();
            try
            {
                // Both values must be non-empty strings. The check runs before the card is opened,
                // yet the finally below closes the card on every exit, including this Err50000
                // branch.
                if (args.ContainsKey("unlockPWD") && !string.IsNullOrEmpty((string)args["unlockPWD"]) && args.ContainsKey("newUserPWD") && !string.IsNullOrEmpty((string)args["newUserPWD"]))
                {

                    //客户端安证控件的shield103版本
                    //初始化卡环境
                    uint errCode = CertUpdateApI.APP_InitCpuCard();
                    if (errCode != 0)
                    {
                        return APP_createErrResultType(errCode);
                    }
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP开卡完成");
                    // 获得必要参数
                    string unlockPWD = Convert.ToString(args["unlockPWD"]);
                    string newUserPWD = Convert.ToString(args["newUserPWD"]);
                    // unlockPWD is passed first and newUserPWD second, the same order as in
                    // unlockPasswd.
                    errCode = CertUpdateApI.APP_unlockPasswd(unlockPWD, newUserPWD);
                    if (errCode != 0)
                    {
                        return APP_createErrResultType(errCode);
                    }
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "RA_解锁调用完成");
                    resultType.Result = true;
                    resultType.addData("成功!");
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;

                }
                else
                {
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数unlockPWD和newUserPWD");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
            }
            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
            finally
            {
                // An unconditional close: unlike the dual-route methods, the App-prefixed ones
                // with a finally always close.
                CertUpdateApI.APP_CloseCpuCard();
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP关卡完成");
            }
        }



        /// <summary>
        /// 取卡内签名证书的证书号
        /// </summary>
        public static ResultType AppGetUserCertID(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=" + args.encode());
            ResultType resultType = new ResultType();
            try
            {
                //客户端安证控件的shield103版本
                //初始化卡环境
                uint errCode = CertUpdateApI.APP_InitCpuCard();
                if (errCode != 0)
                {
                    return APP_createErrResultType(errCode);
                }
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP_打开卡完成");
                //APP_getUserCertID
                errCode = CertUpdateApI.APP_getUserCertID(out string certID);
                if (errCode != 0)
                {
                    return APP_createErrResultType(errCode);
                }
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP_取卡内签名证书的证书号完成");
                resultType.Result = true;
                resultType.addData(certID);
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                return resultType;

            }
            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
            finally
            {
                // The close runs even when the open failed, the same as in the other App-prefixed
                // methods with a finally.
                CertUpdateApI.APP_CloseCpuCard();
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP_关卡完成");
            }
        }

        /// <summary>
        /// 从卡中读取用户信息
        /// </summary>
        public static ResultType AppgetItemUserInfo(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=" + args.encode());
            ResultType resultType = new ResultType();
            try
            {
                //客户端安证控件的shield103版本
                //APP_InitCpuCard
                uint errCode2 = CertUpdateApI.APP_InitCpuCard();
                if (errCode2 != 0)
                {
                    return APP_createErrResultType(errCode2);
                }
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP_打开卡完成");
                //APP_getItemUserInfo
                errCode2 = CertUpdateApI.APP_getItemUserInfo(out string xmlUserInfo2);
                if (errCode2 != 0)
                {
                    return APP_createErrResultType(errCode2);
                }
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP_取卡内的用户信息完成");
                resultType.Result = true;
                resultType.addData(xmlUserInfo2);
                return resultType;
            }

            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
            finally
            {
                CertUpdateApI.APP_CloseCpuCard();
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP_关卡完成");
            }

        }

        /// <summary>
        /// 卡初始化
        /// </summary>
        public static ResultType AppInitMakeCard(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=\"[隐私信息,不予显示]\"");
            ResultType resultType = new ResultType();
            try
            {
                string clearCardPWD = "";//清卡口令(原始密钥验证口令)
                // This method reads the ClearPin key, not raClearCardPWD as InitMakeCard does. A
                // missing or empty value fails before the card is opened.
                if (args.ContainsKey("ClearPin") && !string.IsNullOrEmpty((string)args["ClearPin"]))
                {
                    clearCardPWD = Convert.ToString(args["ClearPin"]);
                    //客户端安证控件的shield103版本

                    //APP开卡
                    uint errCode = CertUpdateApI.APP_InitCpuCard();
                    if (errCode != 0)
                    {
                        return APP_createErrResultType(errCode);
                    }
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP开卡完成");
                    // pTAC is ignored, and the batch number is the only data item. There is no
                    // finally, so a successful run leaves the card open.
                    errCode = CertUpdateApI.APP_InitMakeCard(clearCardPWD, out byte[] pTAC, out string pBatchNumber);
                    if (errCode != 0)
                    {
                        uint errCode2 = CertUpdateApI.APP_CloseCpuCard();
                        if (errCode2 != 0)
                        {
                            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "RA_APP_发卡初始化失败关卡失败!错误代码:" + errCode2 + "错误信息:" + UserCpuCardAPI.RA_GetErrMsg(errCode));
                        }
                        logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP关卡完成");
                        return APP_createErrResultType(errCode);
                    }
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP卡初始化完成");
                    resultType.Result = true;
                    resultType.addData(pBatchNumber);
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                else
                {
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数" + "ClearPin");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }

            }
            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
        }

        /// <summary>
        ///  写卡.
        /// </summary>
        public static ResultType AppWriteCpuCard(Dictionary<string, object> args)
        {
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=\"[隐私信息,不予显示]\"");
            ResultType resultType = new ResultType();
            try
            {
                // The same eight-key non-null check as WriteCpuCard; empty strings pass.
                if (args.ContainsKey("SignCertPEM") && args["SignCertPEM"] != null && args.ContainsKey("EnvCertPEM") && args["EnvCertPEM"] != null && args.ContainsKey("CAEnvKeyPEM") && args["CAEnvKeyPEM"] != null && args.ContainsKey("CASignKeyPEM") && args["CASignKeyPEM"] != null && args.ContainsKey("KmsKeyPEM") && args["KmsKeyPEM"] != null && args.ContainsKey("EnvDataPEM") && args["EnvDataPEM"] != null && args.ContainsKey("CardInfoPEM") && args["CardInfoPEM"] != null && args.ContainsKey("AdminPassWd") && args["AdminPassWd"] != null)
                {
                    // 获得必要参数
                    string SignCertPEM = Convert.ToString(args["SignCertPEM"]);
                    string EnvCertPEM = Convert.ToString(args["EnvCertPEM"]);
                    string CAEnvKeyPEM = Convert.ToString(args["CAEnvKeyPEM"]);
                    string CASignKeyPEM = Convert.ToString(args["CASignKeyPEM"]);
                    string KmsKeyPEM = Convert.ToString(args["KmsKeyPEM"]);
                    string EnvDataPEM = Convert.ToString(args["EnvDataPEM"]);
                    string CardInfoPEM = Convert.ToString(args["CardInfoPEM"]);
                    string AdminPassWd = Convert.ToString(args["AdminPassWd"]);

                    //客户端安证控件的shield103版本
                    uint errCode = CertUpdateApI.APP_WriteCpuCard(SignCertPEM, EnvCertPEM, CASignKeyPEM, CAEnvKeyPEM, KmsKeyPEM, EnvDataPEM, CardInfoPEM, AdminPassWd);
                    if (errCode != 0)
                    {
                        return APP_createErrResultType(errCode);
                    }
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP_写卡完成");
                    resultType.Result = true;
                    resultType.addData("成功!");
                    logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }
                else
                {
                    resultType.Result = false;
                    resultType.addError("args中必须要包含必要的非空参数" + "SignCertPEM、EnvCertPEM、CAEnvKeyPEM、CASignKeyPEM、KmsKeyPEM、EnvDataPEM、CardInfoPEM、AdminPassWd");
                    resultType.addError(BaseCompErrors.Err50000);
                    logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }

            }
            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
            finally
            {
                CertUpdateApI.APP_CloseCpuCard();
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "APP关卡完成");
            }
        }

        /// <summary>
        ///  声明数据
        /// </summary>
        public static ResultType AppDeclareData(Dictionary<string, object> args)
        {
            // The same as the APP route of DeclareData: the wrapper verifies passwd when supplied
            // and checks "$_inData", and its finally closes the card.
            return APP_AutoVerifyPasswdInvoike(logger, args, (ref ResultType resultType) =>
            {
                // 获得必要参数inData
                string inData = Convert.ToString(args["inData"]);

                //客户端安证控件的shield103版本
                uint errCode = CertUpdateApI.APP_DeclareData(inData, out string pDest64, out byte[] pSignature, out string pFillType);
                if (errCode != 0)
                {
                    return APP_createErrResultType(errCode);
                }
                resultType.Result = true;
                resultType.addData(pDest64);
                resultType.addData(pFillType);
                return resultType;
            }, "$_inData");
        }


        /// <summary>
        /// APP counterpart of RA_AutoVerifyPasswdInvoike. The card is opened only inside the passwd
        /// branch, so without passwd the callback runs with no APP_InitCpuCard call from here.
        /// Failures use APP_createErrResultType.
        /// </summary>
        public static ResultType APP_AutoVerifyPasswdInvoike(LoggerHelper logger, Dictionary<string, object> args, TemplateRACallBack callback, params string[] paramNames)
        {
            StackTrace stackTrace = new StackTrace(true);
            // As in the RA wrapper, frame 1 names the calling method, such as AppDeclareData, for
            // attributing the log lines.
            MethodBase mBase = stackTrace.GetFrame(1).GetMethod();
            if (args.ContainsKey("fileContent") && !string.IsNullOrEmpty((string)args["fileContent"]))
            {
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=消息太大,暂不输出...");
            }
            else
            {
                logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "输入参数:args=\"[隐私信息,不予显示]\"");
            }

            ResultType resultType = new ResultType();
            try
            {
                // The same parameter check as the RA wrapper, written with the fully qualified
                // BaseTemplate name.
                if (paramNames != null && paramNames.Length > 0 && !TelraLia.Plugin.Pub.Base.template.BaseTemplate.CheckArgs(ref resultType, args, paramNames))
                {
                    logger.WriteDebugLog(mBase, "参数检查失败,试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
                    return resultType;
                }

                //客户端安证控件的shield103版本
                //验证密码
                if (args.ContainsKey("passwd") && !string.IsNullOrEmpty(Convert.ToString(args["passwd"])))
                {
                    //初始化卡环境
                    uint errCode = CertUpdateApI.APP_InitCpuCard();
                    if (errCode != 0)
                    {
                        return APP_createErrResultType(errCode);
                    }
                    logger.WriteDebugLog(mBase, "APP_打开卡完成");
                    // Verification runs inside the session just opened. A failure closes the card
                    // here and returns before the callback.
                    errCode = CertUpdateApI.APP_verifyPassWD(Convert.ToString(args["passwd"]));
                    if (errCode != 0)
                    {
                        uint errCode2 = CertUpdateApI.APP_CloseCpuCard();
                        if (errCode2 != 0)
                        {
                            logger.WriteDebugLog(mBase, "RA_APP_验证密码失败后，关卡失败!错误代码:" + errCode2 + "错误信息:" + UserCpuCardAPI.RA_GetErrMsg(errCode));
                        }
                        return APP_createErrResultType(errCode);
                    }
                    logger.WriteDebugLog(mBase, "APP_验证密码完成");
                }
                else
                {
                    logger.WriteDebugLog(mBase, "未传递密码,无法验证口令(密码)！");
                }

                // The callback runs after the password step. Its return value becomes the result,
                // and it is logged only when under 8192 characters.
                resultType = callback(ref resultType);
                string jStr = JsonConvert.SerializeObject(resultType, Formatting.Indented);
                logger.WriteDebugLog(mBase, "试图返回:resultType=" + (jStr.Length > 8192 ? "返回信息太大,暂不予输出." : jStr));
                return resultType;

            }
            catch (Exception exp)
            {
                resultType.Result = false;
                resultType.addError("RA:发生了内部错误.");
                resultType.addError(BaseCompErrors.Err60000);
                logger.WriteErrLog(mBase, "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented), exp);
                return resultType;
            }
            finally
            {
                // Closes the card on every path, including a failed parameter check where nothing
                // was opened and a verification failure where the card was already closed above.
                CertUpdateApI.APP_CloseCpuCard();
                logger.WriteDebugLog(mBase, "APP关卡完成");
            }
        }
        /// <summary>
        /// 生成返回对象
        /// </summary>
        /// <param name="errCode"></param>
        /// <returns></returns>
        public static ResultType createErrResultType(uint errCode)
        {
            // Codes whose decimal text contains "5230" carry a retry digit in the fifth character.
            // For example, 52303 gives Substring(4,1) of "3", so cnt is 2 and errCode becomes
            // 52300.
            int cnt = 0;
            if (errCode.ToString().Contains("5230"))
            {
                cnt = Convert.ToInt32(errCode.ToString().Substring(4, 1)) - 1;
                errCode = 52300;
            }

            // The message is looked up after the remap, so for 52303 it is RA_GetErrMsg(52300).
            // The tag added below then reads "Err:RA52300", not the original code.
            string msg = UserCpuCardAPI.RA_GetErrMsg(errCode);

            if (cnt > 0 && msg.Contains(""))
            {
                // Continuing the example, a cnt of 2 appends ",还可重试2次". A retry digit of 1 gives a
                // cnt of 0, and no suffix is added.
                msg += ",还可重试" + cnt + "次";
            }

            // The special codes below replace msg; the default keeps it, retry count included.
            switch (errCode)
            {
                case 30100:
                    msg = "使用如Base64/PEM等算法解码失败.";
                    break;

                case 50040:
                case 50070:
                case 50200:
                    // The HotLine setting is inserted into the text. With no setting the default
                    // "false" appears, so the sentence reads 您可访问(false).
                    string hotLine = ConfigHelper.GetConfigWithDefaultValue(ConfigItem.AppSetting, "App/CustomerService/HotLine", "false");
                    msg = "连接卡介质失败" +
                        " \r\n您的操作未能成功连接卡介质(包括电子口岸IC卡、USB KEY或共享盾设备)，请尝试以下解决方案:" +
                        "\r\n1.检查卡介质是否插入。\r\n确保您的卡介质已正确插入电脑的USB接口，如电脑上有多个卡介质请拔除不使用的介质。" +
                        "\r\n2.重新插拔卡介质。\r\n若已插入但仍未识别,请拔出卡介质，等待3秒后重新插入，如果使用读卡器和IC卡，请同时重新拔插读卡器和IC卡。" +
                        "\r\n3.更换USB接口。\r\n尝试使用电脑的其他USB接口(建议优先选择主机后置接口)。" +
                        "\r\n4.使用原装数据线。\r\n若您的设备需通过数据线连接(如共享盾)，请确保使用原装线材，第三方线材可能导致通信异常。" +
                        "\r\n5.重启电脑。\r\n系统临时故障可能导致连接中断，请重启电脑后再次尝试。" +
                        "\r\n6.更换电脑测试。\r\n可能是当前电脑的USB接口或系统驱动问题，请尝试更换另一台电脑测试。" +
                        "\r\n7.设备可能损坏。\r\n若上述操作均无效，您的卡介质可能存在硬件故障，请联系制卡机构申请更换。\r\n您可访问(" +
                        hotLine +
                        ")查询您所属的制卡机构及联系方式。\r\n";
                    break;
                case 51560:
                case 51570:
                case 167772197:
                    msg = "口令被锁死：若为操作员卡，请使用法人卡解锁；若为法人卡，请到所属数据分中心解锁";
                    // GetErrorMsg reads the card again and builds the lock-out text from the card
                    // type. If that read fails, it also replaces errCode through ref, so the
                    // "Err:RA" tag can differ from the code passed in.
                    msg = GetErrorMsg(ref errCode);
                    break;
                case 51590:
                    string hotLine2 = ConfigHelper.GetConfigWithDefaultValue(ConfigItem.AppSetting, "App/CustomerService/HotLine", "false");
                    msg = "打开卡介质失败" +
                        " \r\n您的操作未能成功打开卡介质(包括电子口岸IC卡、USBKEY或共享盾设备)，请尝试以下解决方案: " +
                        "\r\n1.重新插拔卡介质。\r\n若已插入但仍未识别，请拔出卡介质，等待3秒后重新插入，如果使用读卡器和IC卡，请同时重新拔插读卡器和IC卡。" +
                        "\r\n2.重启电脑。\r\n系统临时故障可能导致连接中断，请重启电脑后再次尝试。" +
                        "\r\n3.更换电脑测试。\r\n可能是当前电脑的USB接口或系统驱动问题，请尝试更换另一台电脑测试。" +
                        "\r\n4.设备可能损坏。\r\n若上述操作均无效，您的卡介质可能存在硬件故障，请联系制卡机构申请更换。\r\n您可访问(" +
                        hotLine2 +
                        ")查询您所属的制卡机构及联系方式。\r\n";
                    break;
                case 167772165:
                case 167772187:
                    msg = "密钥不存在，请重新启动客户端控件后再登录，或联系所属数据分中心重新制卡";
                    break;
                default:
                    break;

            }
            ResultType resultType = new ResultType();
            resultType.Result = false;
            resultType.addError(msg);
            // The error items are always the message followed by "Err:RA" plus the possibly
            // rewritten code.
            resultType.addError("Err:RA" + errCode);
            logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
            return resultType;
        }

        /// <summary>
        /// 生成返回对象
        /// </summary>
        /// <param name="errCode"></param>
        /// <returns></returns>                                                      
        public static ResultType APP_createErrResultType(uint errCode)
        {
            // Has the same special cases as createErrResultType but no 5230 retry handling. The
            // default message comes from CertUpdateApI.APP_GetErrMsg, and the tag is still
            // "Err:RA".
            string msg = string.Empty;
            switch (errCode)
            {
                case 30100:
                    msg = "使用如Base64/PEM等算法解码失败.";
                    break;

                case 50040:
                case 50070:
                case 50200:
                    string hotLine = ConfigHelper.GetConfigWithDefaultValue(ConfigItem.AppSetting, "App/CustomerService/HotLine", "false");
                    msg = "连接卡介质失败" +
                        " \r\n您的操作未能成功连接卡介质(包括电子口岸IC卡、USB KEY或共享盾设备)，请尝试以下解决方案:" +
                        "\r\n1.检查卡介质是否插入。\r\n确保您的卡介质已正确插入电脑的USB接口，如电脑上有多个卡介质请拔除不使用的介质。" +
                        "\r\n2.重新插拔卡介质。\r\n若已插入但仍未识别,请拔出卡介质,等待3秒后重新插入，如果使用读卡器和IC卡，请同时重新拔插读卡器和IC卡。" +
                        "\r\n3.更换USB接口。\r\n尝试使用电脑的其他USB接口(建议优先选择主机后置接口)。" +
                        "\r\n4.使用原装数据线。\r\n若您的设备需通过数据线连接(如共享盾)，请确保使用原装线材，第三方线材可能导致通信异常。" +
                        "\r\n5.重启电脑。\r\n系统临时故障可能导致连接中断，请重启电脑后再次尝试。" +
                        "\r\n6.更换电脑测试。\r\n可能是当前电脑的USB接口或系统驱动问题，请尝试更换另一台电脑测试。" +
                        "\r\n7.设备可能损坏。\r\n若上述操作均无效，您的卡介质可能存在硬件故障，请联系制卡机构申请更换。\r\n您可访问(" +
                        hotLine +
                        ")查询您所属的制卡机构及联系方式。\r\n";
                    break;
                case 51560:
                case 51570:
                case 167772197:
                    msg = "口令被锁死：若为操作员卡，请使用法人卡解锁；若为法人卡，请到所属数据分中心解锁";
                    // As in createErrResultType, the lock-out text comes from GetErrorMsg. That
                    // method reads the card through the RA_ API even on this APP path.
                    msg = GetErrorMsg(ref errCode);
                    break;
                case 51590:
                    string hotLine2 = ConfigHelper.GetConfigWithDefaultValue(ConfigItem.AppSetting, "App/CustomerService/HotLine", "false");
                    msg = "打开卡介质失败" +
                        " \r\n您的操作未能成功打开卡介质(包括电子口岸IC卡、USBKEY或共享盾设备)，请尝试以下解决方案: " +
                        "\r\n1.重新插拔卡介质。\r\n若已插入但仍未识别，请拔出卡介质，等待3秒后重新插入，如果使用读卡器和IC卡，请同时重新拔插读卡器和IC卡。" +
                        "\r\n2.重启电脑。\r\n系统临时故障可能导致连接中断，请重启电脑后再次尝试。" +
                        "\r\n3.更换电脑测试。\r\n可能是当前电脑的USB接口或系统驱动问题，请尝试更换另一台电脑测试。" +
                        "\r\n4.设备可能损坏。\r\n若上述操作均无效，您的卡介质可能存在硬件故障，请联系制卡机构申请更换。\r\n您可访问(" +
                        hotLine2 +
                        ")查询您所属的制卡机构及联系方式。\r\n";
                    break;
                case 167772165:
                case 167772187:
                    msg = "密钥不存在，请重新启动客户端控件后再登录，或联系所属数据分中心重新制卡";
                    break;
                default:
                    msg = CertUpdateApI.APP_GetErrMsg(errCode);
                    break;

            }
            ResultType resultType = new ResultType();
            resultType.Result = false;
            resultType.addError(msg);
            resultType.addError("Err:RA" + errCode);
            logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
            return resultType;
        }

        /// <summary>
        /// 生成返回对象(白色902和903读卡器)
        /// </summary>
        /// <param name="errCode"></param>
        /// <returns></returns>                                                      
        public static ResultType Spc_createErrResultType(uint errCode)
        {
            // For the Spc route used by getGetCardUserInfo. The special codes match the other
            // builders, the default text comes from WSSPSecureAPI.SpcGetErrMsg, and codes are
            // tagged "Err:Custom" instead of "Err:RA".
            string msg = string.Empty;
            switch (errCode)
            {
                case 30100:
                    msg = "使用如Base64/PEM等算法解码失败.";
                    break;

                case 50040:
                case 50070:
                case 50200:
                    string hotLine = ConfigHelper.GetConfigWithDefaultValue(ConfigItem.AppSetting, "App/CustomerService/HotLine", "false");
                    msg = "连接卡介质失败" +
                        " \r\n您的操作未能成功连接卡介质(包括智能密码钥匙、智能IC卡或共享盾设备)，请尝试以下解决方案:" +
                        "\r\n1.检查卡介质是否插入。\r\n确保您的卡介质已正确插入电脑的USB接口，如电脑上有多个卡介质请拔除不使用的介质。" +
                        "\r\n2.重新插拔卡介质。\r\n若已插入但仍未识别,请拔出卡介质,等待3秒后重新插入，如果使用读卡器和IC卡，请同时重新拔插读卡器和IC卡。" +
                        "\r\n3.更换USB接口。\r\n尝试使用电脑的其他USB接口(建议优先选择主机后置接口)。" +
                        "\r\n4.使用原装数据线。\r\n若您的设备需通过数据线连接(如共享盾)，请确保使用原装线材，第三方线材可能导致通信异常。" +
                        "\r\n5.重启电脑。\r\n系统临时故障可能导致连接中断，请重启电脑后再次尝试。" +
                        "\r\n6.更换电脑测试。\r\n可能是当前电脑的USB接口或系统驱动问题，请尝试更换另一台电脑测试。" +
                        "\r\n7.设备可能损坏。\r\n若上述操作均无效，您的卡介质可能存在硬件故障，请联系所属电子口岸数据分中心申请更换。\r\n您可访问(" +
                        hotLine +
                        ")查询您所属数据分中心及联系方式。\r\n";
                    break;
                case 51560:
                case 51570:
                case 167772197:
                    msg = "口令被锁死：若为操作员卡，请使用法人卡解锁；若为法人卡，请到所属数据分中心解锁";
                    // errCode may be replaced here through ref, so the "Err:Custom" tag can show
                    // the code of the card read inside GetErrorMsg.
                    msg = GetErrorMsg(ref errCode);
                    break;
                case 51590:
                    string hotLine2 = ConfigHelper.GetConfigWithDefaultValue(ConfigItem.AppSetting, "App/CustomerService/HotLine", "false");
                    msg = "打开卡介质失败" +
                        " \r\n您的操作未能成功打开卡介质(包括智能密码钥匙、智能IC卡或共享盾设备)，请尝试以下解决方案: " +
                        "\r\n1.重新插拔卡介质。\r\n若已插入但仍未识别，请拔出卡介质，等待3秒后重新插入，如果使用读卡器和IC卡，请同时重新拔插读卡器和IC卡。" +
                        "\r\n2.重启电脑。\r\n系统临时故障可能导致连接中断，请重启电脑后再次尝试。" +
                        "\r\n3.更换电脑测试。\r\n可能是当前电脑的USB接口或系统驱动问题，请尝试更换另一台电脑测试。" +
                        "\r\n4.设备可能损坏。\r\n若上述操作均无效，您的卡介质可能存在硬件故障，请联系所属电子口岸数据分中心申请更换。\r\n您可访问(" +
                        hotLine2 +
                        ")查询您所属数据分中心及联系方式。\r\n";
                    break;
                case 167772165:
                case 167772187:
                    msg = "密钥不存在，请重新启动客户端控件后再登录，或联系所属数据分中心重新制卡";
                    break;
                default:
                    msg = WSSPSecureAPI.SpcGetErrMsg(errCode);
                    break;

            }
            ResultType resultType = new ResultType();
            resultType.Result = false;
            resultType.addError(msg);
            // The "Err:Custom" tag lets callers tell Spc failures apart from RA_ and APP_
            // failures, which share the "Err:RA" tag.
            resultType.addError("Err:Custom" + errCode);
            logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:resultType=" + JsonConvert.SerializeObject(resultType, Formatting.Indented));
            return resultType;
        }
        /// <summary>
        ///获取根据卡的AreaCD
        /// </summary>
        /// <returns></returns>
        private static string getAreaCD()
        {
            string AreaCD = string.Empty;
            return AreaCD;
        }

        #region ----以下代码从后台基础组件拷贝过来的
        /// <summary>
        /// 523开头的判断是不是卡锁定（口令错误达到3次），其他的为卡异常。只有523开头的才需要获取最新的错误信息，其他开头的不需要，获取token的时候报错会有200ms左右的卡顿
        /// </summary>
        /// <param name="errCode"></param>
        /// <returns></returns>
        private static string GetErrorMsg(ref uint errCode)
        {
            // Builds the lock-out message from the card's own information. It does this by reading
            // the card again, splitting the returned text into fields, and choosing a message from
            // the card-type field.
            string errMsg = string.Empty;
            string szInfo = string.Empty;
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "错误信息转换,转换前errCode为：" + errCode.ToString());
            // When this read fails, its non-zero code replaces errCode through the ref parameter,
            // and covertErrResultByType supplies the message instead of the lock-out text.
            uint errCode2 = GetSZInfo_903(out szInfo);
            if (errCode2 != 0)
            {
                errMsg = covertErrResultByType(errCode2);
                errCode = errCode2;
                return errMsg;
            }

            // The text is split on "||" with empty entries removed, so indexes count only
            // non-empty fields. Field 8 is raCode and field 9 is cardType, so at least ten
            // non-empty fields are needed, or the indexing throws IndexOutOfRangeException.
            string[] szInfoArray = szInfo.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
            string raCode = szInfoArray[8];
            string cardType = szInfoArray[9];
            logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "获取到RaCode：" + raCode + ", CardType：" + cardType);
            // cardType "02" or "04" gives a fixed message. "06", "08" and "10" add sub-center
            // text, and "12" adds the legal-person-card hint before it. Any other card type
            // returns an empty string.
            if (cardType.Equals("02") || cardType.Equals("04"))
            {
                errMsg = "口令被锁死：请联系所属数据分中心解锁";
            }

            if (cardType.Equals("06") || cardType.Equals("08") || cardType.Equals("10"))
            {
                // GetSubCenterInfo makes an HTTP request, so these card types add a network round
                // trip to building the error message.
                errMsg = "口令被锁死：" + GetSubCenterInfo(raCode);
            }

            if (cardType.Equals("12"))
            {
                errMsg = "口令被锁死：请使用法人卡解锁或" + GetSubCenterInfo(raCode);
            }

            return errMsg;
        }

        /// <summary>
        /// The reader probe is cast to uint. A value of 0 reads with RA_getItemUserInfo, and any
        /// other status, including 1 or a negative value, reads with RA_GetCard2UserInfo. szInfo is
        /// whatever the call wrote out, and the caller only uses it when the returned code is 0.
        /// </summary>
        private static uint GetSZInfo_903(out string szInfo)
        {
            string xmlUserInfo = string.Empty;
            uint errCode = (uint)UserCpuCardAPI.Is903Reader();
            if (errCode == 0)//0：903读卡器
            {
                errCode = UserCpuCardAPI.RA_getItemUserInfo(out xmlUserInfo);
                szInfo = xmlUserInfo;
                return errCode;
            }
            else
            {
                errCode = UserCpuCardAPI.RA_GetCard2UserInfo(out xmlUserInfo);
                szInfo = xmlUserInfo;
                return errCode;
            }
        }

        /// <summary>
        /// 拿到是错误码转换成对应的错误提示
        /// </summary>
        /// <param name="errCode"></param>
        /// <returns></returns>
        private static string covertErrResultByType(uint errCode)
        {
            // Used only by GetErrorMsg when its card read fails. It uses 1001 for the decode
            // message where the other builders use 30100, and the default text comes from
            // WSSPSecureAPI.SpcGetErrMsg.
            string msg = string.Empty;
            switch (errCode)
            {
                case 1001:
                    msg = "Base64/PEM解码失败~";
                    break;
                case 50040:
                case 50070:
                case 50200:
                    string hotLine = ConfigHelper.GetConfigWithDefaultValue(ConfigItem.AppSetting, "App/CustomerService/HotLine", "false");
                    msg = "连接卡介质失败" +
                        " \r\n您的操作未能成功连接卡介质(包括智能密码钥匙、智能IC卡或共享盾设备)，请尝试以下解决方案:" +
                        "\r\n1.检查卡介质是否插入。\r\n确保您的卡介质已正确插入电脑的USB接口，如电脑上有多个卡介质请拔除不使用的介质。" +
                        "\r\n2.重新插拔卡介质。\r\n若已插入但仍未识别,请拔出卡介质,等待3秒后重新插入，如果使用读卡器和IC卡，请同时重新拔插读卡器和IC卡。" +
                        "\r\n3.更换USB接口。\r\n尝试使用电脑的其他USB接口(建议优先选择主机后置接口)。" +
                        "\r\n4.使用原装数据线。\r\n若您的设备需通过数据线连接(如共享盾)，请确保使用原装线材，第三方线材可能导致通信异常。" +
                        "\r\n5.重启电脑。\r\n系统临时故障可能导致连接中断，请重启电脑后再次尝试。" +
                        "\r\n6.更换电脑测试。\r\n可能是当前电脑的USB接口或系统驱动问题，请尝试更换另一台电脑测试。" +
                        "\r\n7.设备可能损坏。\r\n若上述操作均无效，您的卡介质可能存在硬件故障，请联系所属电子口岸数据分中心申请更换。\r\n您可访问(" +
                        hotLine +
                        ")查询您所属数据分中心及联系方式。\r\n";
                    break;
                case 51560:
                case 51570:
                case 167772197:
                    // The lock-out codes keep the generic text here and do not call GetErrorMsg,
                    // so no second card read starts from this method.
                    msg = "口令被锁死：若为操作员卡，请使用法人卡解锁；若为法人卡，请到所属数据分中心解锁";
                    break;
                case 51590:
                    string hotLine2 = ConfigHelper.GetConfigWithDefaultValue(ConfigItem.AppSetting, "App/CustomerService/HotLine", "false");
                    msg = "打开卡介质失败" +
                        " \r\n您的操作未能成功打开卡介质(包括智能密码钥匙、智能IC卡或共享盾设备)，请尝试以下解决方案: " +
                        "\r\n1.重新插拔卡介质。\r\n若已插入但仍未识别，请拔出卡介质，等待3秒后重新插入，如果使用读卡器和IC卡，请同时重新拔插读卡器和IC卡。" +
                        "\r\n2.重启电脑。\r\n系统临时故障可能导致连接中断，请重启电脑后再次尝试。" +
                        "\r\n3.更换电脑测试。\r\n可能是当前电脑的USB接口或系统驱动问题，请尝试更换另一台电脑测试。" +
                        "\r\n4.设备可能损坏。\r\n若上述操作均无效，您的卡介质可能存在硬件故障，请联系所属电子口岸数据分中心申请更换。\r\n您可访问(" +
                        hotLine2 +
                        ")查询您所属数据分中心及联系方式。\r\n";
                    break;
                case 167772165:
                case 167772187:
                    msg = "密钥不存在，请重新启动客户端控件后再登录，或联系所属数据分中心重新制卡";
                    break;
                default:
                    msg = WSSPSecureAPI.SpcGetErrMsg(errCode);
                    break;
            }

            logger.WriteInfoLog(MethodInfo.GetCurrentMethod(), "试图返回:args=" + msg);
            return msg;
        }

        private static string GetSubCenterInfo(string raCode)
        {
            // The HotLine setting is the fallback result. The request URL is the SubCenterUrl
            // setting followed directly by raCode, with no separator added.
            string defaultInfo = ConfigHelper.GetConfigWithDefaultValue(ConfigItem.AppSetting, "App/CustomerService/HotLine", "false");
            string getSubCentURI = ConfigHelper.GetConfigWithDefaultValue(ConfigItem.AppSetting, "App/CustomerService/SubCenterUrl", "false") + raCode;

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(getSubCentURI);
            try
            {
                webRequest.Method = "GET";
                // GetResponse throws WebException for error statuses, so most failures end in the
                // catch. A non-OK status that does not throw returns the bare fallback.
                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                if (webResponse.StatusCode == HttpStatusCode.OK)
                {
                    var getStream = webResponse.GetResponseStream();
                    using (StreamReader sr = new StreamReader(getStream))
                    {
                        string postContent = sr.ReadToEnd();
                        // JObject.Parse throws on a body that is not a JSON object, which also
                        // lands in the catch with the fallback sentence.
                        JObject jObj = JObject.Parse(postContent);

                        logger.WriteDebugLog(MethodInfo.GetCurrentMethod(), "获取到所属分中心信息：" + postContent);

                        if (jObj["data"] != null)
                        {
                            // The data token is turned into text, and square brackets and double
                            // quotes are removed. For an array of strings this leaves the items
                            // separated by commas, with the line breaks and indentation that
                            // JToken.ToString() produces.
                            defaultInfo = jObj["data"].ToString().Replace("[", "").Replace("]", "").Replace("\"", "");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.WriteErrLog(MethodInfo.GetCurrentMethod(), "获取分中心信息异常:", ex);
                // On an exception the fallback is wrapped in a full sentence, while the normal
                // path returns only the fetched or fallback text. GetErrorMsg places either form
                // after "口令被锁死：".
                return "访问(" + defaultInfo + ")查询所属数据分中心及联系方式。";
            }

            return defaultInfo;
        }
        #endregion

        /// <summary>
        /// Callback shape for both password wrappers. It receives the wrapper's ResultType by ref
        /// and returns the result the wrapper should pass back to its caller.
        /// </summary>
        public delegate ResultType TemplateRACallBack(ref ResultType resultType);
    }
}
