using System;

namespace Microsoft.SW.Common.LoggerUtility
{
    /// <summary>
    /// Logging Category
    /// </summary>
    public enum LogCategory
    {
        /// <summary>
        /// Members are numbered 0 to 3 in order; inserting one shifts the values after it.
        /// </summary>
        Debug,
        Exception,
        Info,
        Warn
    }
}
