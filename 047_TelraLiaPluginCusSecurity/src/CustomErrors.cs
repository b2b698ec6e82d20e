using TelraLia.Pub.BaseComponent.component;

namespace TelraLia.Plugin.Cus.Security
{
    /// <summary>
    /// 海关卡相关插件的错误码, 形如 "Err:Custom" 加编号. 卡返回的原生错误码也以 "Err:Custom" 加原生码返回
    /// (见 CusSecurity.createErrResultType).
    /// </summary>
    public class CustomErrors : BaseCompErrors
    {
        /// <summary>
        /// PDF检查失败
        /// </summary>
        public static readonly string Err40000 = "Err:Custom40000";

        /// <summary>
        /// 证书信息为空
        /// </summary>
        public static readonly string Err40004 = "Err:Custom40004";

        /// <summary>
        /// Xml结构的PDF签名失败
        /// </summary>
        public static readonly string Err40010 = "Err:Custom40010";

        /// <summary>
        /// PDF批量加签失败
        /// </summary>
        public static readonly string Err40100 = "Err:Custom40100";

        /// <summary>
        /// PDF验签失败
        /// </summary>
        public static readonly string Err40101 = "Err:Custom40101";

        /// <summary>
        /// PDF组件扫描或加签失败
        /// </summary>
        public static readonly string Err60010 = "Err:Custom60010";
    }
}
