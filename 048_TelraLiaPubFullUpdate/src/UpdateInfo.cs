namespace TelraLia.Pub.FullUpdate
{
    /// <summary>
    /// 安装包版本信息(iKeyUpdateInfo.txt 的内容): {"Ver":"a.b.c[_x]","Info":"CertificateUpdate"|...}
    /// </summary>
    public class UpdateInfo
    {
        /// <summary>
        /// Ver is plain text such as a.b.c or a.b.c_x.
        /// </summary>
        public string Ver { get; set; }

        public string Info { get; set; }
    }
}
