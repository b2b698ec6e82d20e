namespace TelraLia.Plugin.JSCA.Security.norlatec.error
{
    /// <summary>
    /// JSCA的错误类型
    /// </summary>
    public static partial class JSCAError
    {
    }
}
