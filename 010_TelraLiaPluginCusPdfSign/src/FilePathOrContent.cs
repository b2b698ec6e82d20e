/*
 * Carries a PDF either as a full file path or as its raw bytes, as a serializable pair of plain
 * get/set properties; neither property checks the other, so the code that fills it decides which
 * one is meaningful.
 */
using System;

namespace TelraLia.Plugin.Cus.PdfSign
{
    [Serializable]
    public class FilePathOrContent
    {
        #region 私有字段
        /// <summary>
        /// 文件路径全名
        /// </summary>
        string _fileFullPath;
        /// <summary>
        /// 文件内容
        /// </summary>
        byte[] _fileContent;
        #endregion

        #region 构造函数
        /// <summary>
        /// 空构造函数
        /// </summary>
        public FilePathOrContent() { }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="fileFullPath">文件路径</param>
        /// <param name="fileContent">文件字节码</param>
        public FilePathOrContent(string fileFullPath, byte[] fileContent) 
        {
            // Both values are stored as given, with no validation; the array is kept by reference,
            // and null is accepted for either.
            this.FileFullPath = fileFullPath;
            this.FileContent = fileContent;
        }
        #endregion

        #region 属性成员
        /// <summary>
        /// 获取设置文件路径
        /// </summary>
        public string FileFullPath
        {
            get { return _fileFullPath;}
            set { _fileFullPath = value; }
        }
        /// <summary>
        /// 获取设置文件字节数组
        /// </summary>
        public byte[] FileContent
        {
            get { return _fileContent; }
            set { _fileContent = value; }
        }
        #endregion
    }
}
