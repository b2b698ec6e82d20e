namespace TelraLia.Plugin.JSCA.Security.norlatec.error
{
    /// <summary>
    /// JSCA的错误类型
    /// </summary>
    public static class JSCAError
    {
        /// <summary>
        /// Codes are passed on in results; keep the strings as they are, since callers may match on
        /// them.
        /// </summary>
        public const string Err70101 = "Err:JSCA70101";
        public const string Err70102 = "Err:JSCA70102";
        public const string Err70103 = "Err:JSCA70103";
        public const string Err70105 = "Err:JSCA70105";
        public const string Err70107 = "Err:JSCA70107";
    }
}
