using TelraLia.Pub.BaseComponent.component;

namespace TelraLia.GARNEZO.Security
{
    /// <summary>
    /// Error codes for this module, in the form "Err:Garnezo" plus a number. 4000x codes cover
    /// service, database and configuration failures, 4002x cover arguments passed to
    /// GFASecurityAPI, and 401xx cover specific certificate check results.
    /// </summary>
    class GARNEZOErrors : BaseCompErrors
    {
        /// <summary>
        /// MOFCOM模块-验签服务无法访问
        /// </summary>
        public static readonly string Err40000 = "Err:Garnezo40000";
        /// <summary>
        /// MOFCOM模块-加密机无法访问
        /// </summary>
        public static readonly string Err40010 = "Err:Garnezo40010";
        /// <summary>
        /// MOFCOM模块-服务器回执错误
        /// </summary>
        public static readonly string Err40001 = "Err:Garnezo40001";
        /// <summary>
        /// MOFCOM模块-验签服务3端连接失败
        /// </summary>
        public static readonly string Err40002 = "Err:Garnezo40002";
        /// <summary>
        /// MOFCOM模块-数据库连接失败
        /// </summary>
        public static readonly string Err40003 = "Err:Garnezo40003";
        /// <summary>
        /// MOFCOM模块-加载商务部配置表失败
        /// </summary>
        public static readonly string Err40004 = "Err:Garnezo40004";
        /// <summary>
        /// MOFCOM模块-返回的Context为空
        /// </summary>
        public static readonly string Err40005 = "Err:Garnezo40005";
        /// <summary>
        /// MOFCOM模块-证书与私钥为配对
        /// </summary>
        public static readonly string Err40006 = "Err:Garnezo40006";

        /// <summary>
        /// MOFCOM模块-GFASecurityApi类缺少参数
        /// </summary>
        public static readonly string Err40020 = "Err:Garnezo40020";
        /// <summary>
        /// MOFCOM模块-GFASecurityApi类参数错误
        /// </summary>
        public static readonly string Err40021 = "Err:Garnezo40021";

        /// <summary>
        /// MOFCOM模块-检验USB KEY的PIN值, 验证失败
        /// </summary>
        public static readonly string Err40100 = "Err:Garnezo40100";
        /// <summary>
        /// MOFCOM模块-检验USB KEY的PIN值, 查找文件失败
        /// </summary>
        public static readonly string Err40101 = "Err:Garnezo40101";
        /// <summary>
        /// MOFCOM模块-检查当前证书是否有私钥, 不存在
        /// </summary>
        public static readonly string Err40110 = "Err:Garnezo40110";
        /// <summary>
        /// MOFCOM模块-检查当前证书是否有私钥, 错误
        /// </summary>
        public static readonly string Err40111 = "Err:Garnezo40111";
        /// <summary>
        /// MOFCOM模块-验证证书是否有效, 错误
        /// </summary>
        public static readonly string Err40120 = "Err:Garnezo40120";
        /// <summary>
        /// MOFCOM模块-验证证书是否有效, DLL验证出错
        /// </summary>
        public static readonly string Err40121 = "Err:Garnezo40121";
        /// <summary>
        /// MOFCOM模块-验证证书是否有效, 验证出错
        /// </summary>
        public static readonly string Err40122 = "Err:Garnezo40122";
    }
}
