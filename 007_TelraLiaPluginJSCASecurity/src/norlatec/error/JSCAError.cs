using System;

namespace TelraLia.Plugin.JSCA.Security.norlatec.error
{
    /// <summary>
    /// JSCA的错误类型
    /// Error codes are returned as strings in ResultType, so callers compare them by their text
    /// value.
    /// </summary>
    public static class JSCAError
    {
        ///<summary>
        /// 开卡失败
        ///</summary>
        public const String Err70101 = "Err:JSCA70101";

        ///<summary>
        /// 验证口令失败
        ///</summary>
        public const String Err70102 = "Err:JSCA70102";

        ///<summary>
        /// 签名失败 
        ///</summary> 
        public const String Err70103 = "Err:JSCA70103";

        ///<summary>
        /// 获取签名证书失败
        ///</summary>
        public const String Err70105 = "Err:JSCA70105";

        ///<summary>
        /// 获取摘要失败
        ///</summary>
        public const String Err70107 = "Err:JSCA70107";
    }
}
