/*
 * Maps the program's LogCategory levels onto Prism's Category and passes the message to the
 * ILogger found through the service locator, tagged with type T. The one-argument overload logs at
 * Info.
 */
using System;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.ServiceLocation;
using MITEVEX.Interface;

namespace Microsoft.SW.Common.LoggerUtility
{
    public class LogHelper
    {
        public static void Log<T>(string message) where T : class
        {
            Log<T>(message, LogCategory.Info);
        }

        public static void Log<T>(string message, LogCategory category) where T : class
        {
            Category t = Category.Debug;
            switch (category)
            {
                case LogCategory.Debug:
                case LogCategory.Trace:
                    t = Category.Debug;
                    break;
                case LogCategory.Exception:
                case LogCategory.Error:
                    t = Category.Exception;
                    break;
                case LogCategory.Info:
                case LogCategory.Information:
                    t = Category.Info;
                    break;
                // Warn and Stop are logged as Warn.
                default:
                    t = Category.Warn;
                    break;
            }

            // The logger is resolved again on every call rather than cached, and the message is
            // dropped when the locator returns null.
            var _logger = ServiceLocator.Current.GetInstance<ILogger>();
            if (_logger != null)
            {
                _logger.Log<T>(message, t);
            }
        }
    }
}
