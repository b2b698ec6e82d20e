using System;
using System.Collections.Generic;
using System.Reflection;
using TelraLia.Pub.BaseComponent.component;
using TelraLia.Pub.Utils.entity;
using TelraLia.Pub.Utils.helper;

namespace TelraLia.Plugin.Pub.Base.template
{
    /// <summary>
    /// 插件方法的回调: 在检查过参数后执行, 返回方法的结果.
    /// </summary>
    public delegate ResultType TemplateCallBack(ref ResultType resultType);

    /// <summary>
    /// 插件方法的公共模板: 检查参数, 执行回调, 把未捕获的异常转为错误结果, 记录日志.
    /// </summary>
    public static class BaseTemplate
    {
        /// <summary>
        /// Uses Err60000 as the code returned when the callback throws.
        /// </summary>
        public static ResultType CheckArgsInvoike(LoggerHelper logger, Dictionary<string, object> args,
            TemplateCallBack callback, params string[] paramNames)
        {
            return CheckArgsInvoike(logger, args, BaseCompErrors.Err60000, callback, paramNames);
        }

        /// <summary>
        /// errCode 为回调发生未捕获异常时返回的错误码.
        /// </summary>
        public static ResultType CheckArgsInvoike(LoggerHelper logger, Dictionary<string, object> args, string errCode,
            TemplateCallBack callback, params string[] paramNames)
        {
            var resultType = new ResultType();
            // Only the argument names are logged, never their values, so a passwd value stays out
            // of the log. Null args is logged as "null".
            logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "参数:" + (args == null ? "null" : string.Join(",", args.Keys)));
            try
            {
                // On failure resultType already holds the message and Err50000, and the callback
                // is not run.
                if (!CheckArgs(ref resultType, args, paramNames))
                {
                    return resultType;
                }

                // The callback gets the same instance by ref, but its return value is what the
                // caller receives.
                resultType = callback(ref resultType);
            }
            catch (Exception ex)
            {
                logger.WriteErrLog(MethodBase.GetCurrentMethod(), "方法执行发生内部错误:" + ex.Message, ex);
                // A new result drops any data the callback had added. The message comes first, so
                // errCode is always the second Error entry.
                resultType = new ResultType();
                resultType.Result = false;
                resultType.addError("方法执行发生内部错误:" + ex.Message);
                resultType.addError(errCode);
            }

            logger.WriteDebugLog(MethodBase.GetCurrentMethod(), "执行结果:Result=" + resultType.Result);
            return resultType;
        }

        /// <summary>
        /// 检查参数: 不带前缀的名称必须存在; "$_"前缀的名称必须存在且值不为空.
        /// 不通过时在 resultType 中写入 Err50000 并返回 false.
        /// </summary>
        public static bool CheckArgs(ref ResultType resultType, Dictionary<string, object> args, params string[] paramNames)
        {
            // Only an explicit null array skips the check. A call with no names passes an empty
            // array and also returns true.
            if (paramNames == null)
            {
                return true;
            }

            foreach (var paramName in paramNames)
            {
                // For example "$_passwd" checks the key "passwd", and its value must not be null
                // or convert to an empty string.
                var notEmpty = paramName.StartsWith("$_");
                var name = notEmpty ? paramName.Substring(2) : paramName;
                // A plain name only needs the key, so a null value passes. A null args fails on
                // the first name. Only the first failing name is reported.
                if (args == null || !args.ContainsKey(name)
                    || (notEmpty && (args[name] == null || string.IsNullOrEmpty(Convert.ToString(args[name])))))
                {
                    resultType.Result = false;
                    resultType.addError("参数获取失败,args中必须要包含必要的参数:" + name + "!");
                    resultType.addError(BaseCompErrors.Err50000);
                    return false;
                }
            }

            return true;
        }
    }
}
