using System;

namespace Microsoft.SW.Common.LoggerUtility
{
    /// <summary>
    /// Logging Category
    /// </summary>
    public enum LogCategory
    {
        /// <summary>
        /// Members are numbered from 0 in order; inserting one shifts the values after it.
        /// </summary>
        Debug,
        Exception,
        Info,
        Warn,
        Error,
        Trace,
        Information,
        Stop
    }
}
