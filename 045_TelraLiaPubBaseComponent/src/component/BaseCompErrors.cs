namespace TelraLia.Pub.BaseComponent.component
{
    /// <summary>
    /// 组件公共错误码, 形如 "Err:Base" 加编号; 各插件的错误码类继承本类并加上自己的编号.
    /// </summary>
    public class BaseCompErrors
    {
        /// <summary>
        /// Base64/PEM数据解码失败
        /// </summary>
        public static readonly string Err30100 = "Err:Base30100";

        /// <summary>
        /// 数据格式错误
        /// </summary>
        public static readonly string Err30200 = "Err:Base30200";

        /// <summary>
        /// 参数缺失或无效
        /// </summary>
        public static readonly string Err50000 = "Err:Base50000";

        /// <summary>
        /// 方法发生内部错误
        /// </summary>
        public static readonly string Err60000 = "Err:Base60000";

        /// <summary>
        /// 文件不存在或读写失败
        /// </summary>
        public static readonly string Err60001 = "Err:Base60001";

        /// <summary>
        /// 操作失败(下载、上传、本地文件缺失)
        /// </summary>
        public static readonly string Err60002 = "Err:Base60002";

        /// <summary>
        /// 扫描仪驱动检查失败
        /// </summary>
        public static readonly string Err60200 = "Err:Base60200";
    }
}
