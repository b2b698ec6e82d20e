using TelraLia.Pub.BaseComponent.component; 

namespace TelraLia.Plugin.FileUpload.error
{
    /// <summary>
    /// 文件上传错误码
    /// </summary>
    public   class FileUploadErrors:BaseCompErrors
    {
        #region 40000~40999:文件上传自定义异常
        /// <summary>
        /// 失败标题
        /// </summary>
        public  static readonly string Err40000 = ("Err:FileUpload40000");
        #endregion 
    }
}
