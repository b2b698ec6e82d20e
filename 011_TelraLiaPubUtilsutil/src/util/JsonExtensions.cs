namespace TelraLia.Pub.Utils.util
{
    /// <summary>
    /// JSON 编码的扩展方法, 用于日志中输出参数.
    /// </summary>
    public static class JsonExtensions
    {
        /// <summary>
        /// 将对象使用JSON格式编码(同 JSON.encode)
        /// </summary>
        public static string encode(this object v)
        {
            return JSON.encode(v);
        }
    }
}
