/*
 * Carries one file's upload parameters and its live progress, and turns that progress into display
 * values. The identity values (URL, paths, names, size, system number and name, delete flag) are
 * set once in the constructor and only read afterwards. The changing values (replace, finishSize,
 * msg, start and finish time, status) are written directly when FormStaticCache.mainForm is null;
 * otherwise the write is posted with BeginInvoke to that form's thread, so a read right after the
 * set can still see the old value. The status, speed, remaining, progressValue and progress
 * getters are computed from those fields on every read.
 */
using TelraLia.Pub.Utils.cache;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

namespace TelraLia.Plugin.FileUpload.entity
{
    /// <summary>
    /// 文件实体类
    /// </summary>
    public class FileUploadEntity
    {
        /// <summary>
        /// 上传地址
        /// </summary>
        private string _uploadUrl;
        /// <summary>
        /// 文件本地路径
        /// </summary>
        private string _filePath;
        /// <summary>
        /// 文件名
        /// </summary>
        private string _fileName;
        /// <summary>
        /// 展示时文件名
        /// </summary>
        private string _fileShowName;
        /// <summary>
        /// 文件Id
        /// </summary>
        private string _fileId;
        /// <summary>
        /// 文件大小
        /// </summary>
        private long _fileSize;
        /// <summary>
        /// 系统号D330
        /// </summary>
        private string _assono;
        /// <summary>
        /// 系统名
        /// </summary>
        private string _sysname;
        /// <summary>
        /// 文件重试次数
        /// </summary>
        private volatile int _retrytimes = 0;
        /// <summary>
        /// cookie信息
        /// </summary>
        private volatile string _cookies = null;
        /// <summary>
        /// 传完后是否删除文件 Y/N
        /// </summary>
        private volatile string _del;
        /// <summary>
        /// 已上传文件大小
        /// </summary>
        private long _finishSize;
        /// <summary>
        /// 文件上传后 错误日志或返回url地上
        /// </summary>
        private volatile string _msg;
        /// <summary>
        /// 开始时间
        /// </summary>
        private DateTime _startTime;
        /// <summary>
        /// 结束时间
        /// </summary>
        private DateTime _finishTime;
        /// <summary>
        /// 上传状态
        /// 准备上传(0);上传中(10);上传完成(30);
        /// 传输出错(-10);认证失败(-20);未知的错误(-30);
        ///</summary>
        private volatile int _status = 0;

        /// <summary>
        /// Holds "Y" or "N" as passed in by the caller; the plugin normalises it to exactly one of
        /// those before construction.
        /// </summary>
        private volatile string _isSaveExp = "N";  //是否需要保存上传后的访问路径到
        /// <summary>
        /// 替换已经存在的文件 Y：替换，N：不替换（命中就返回）
        /// </summary>
        private volatile string _replace = "Y";
        #region 初始化
        /// <summary>
        /// 必要的参数上传
        /// </summary>
        /// <param name="uploadUrl"></param>
        /// <param name="cookies"></param>
        /// <param name="filePath"></param>
        /// <param name="fileName"></param>
        /// <param name="fileSize"></param>
        /// <param name="assono"></param>
        /// <param name="sysname"></param>
        /// <param name="del"></param>
        /// <param name="isSaveExp">是否保存上传后的访问路径到OS_DOC_OSS表中</param>
        public FileUploadEntity(string uploadUrl,string cookies,string filePath,string fileName,long fileSize,string assono,string sysname,string del,string isSaveExp)
        {
            _uploadUrl = uploadUrl;
            // Goes through the cookies property; that setter writes the field directly.
            this.cookies = cookies;
            _filePath = filePath;
            _fileName = fileName;
            _fileSize = fileSize;
            _assono = assono;
            _sysname = sysname;
            _del = del;
            _isSaveExp = isSaveExp;

            // An empty fileName falls back to the local file name, e.g. "" with "D:/2.jpg" shows
            // "2.jpg"; a null fileName throws here.
            _fileShowName = fileName.Equals(string.Empty) ? Path.GetFileName(_filePath) : fileName;
            // Starts empty; the uploader side sets it through the fileId setter, and the plugin
            // builds a name from it when no upload name was given.
            _fileId = string.Empty;
        }
        #endregion

        #region 属性
        /// <summary>
        /// 文件上传路径
        /// </summary>
        public string uploadUrl
        {
            get { return _uploadUrl; }
        }
        /// <summary>
        /// 文件本地路径
        /// </summary>
        public string filePath
        {
            get { return _filePath; }
        }
        /// <summary>
        /// 文件名
        /// </summary>
        public string fileName
        {
            get { return _fileName; }
        }
        /// <summary>
        /// 文件名
        /// </summary>
        public string fileShowName
        {
            get { return _fileShowName; }
        }
        /// <summary>
        /// fileId
        /// </summary>
        public string fileId{
            get { return _fileId; }
            // Unlike the progress setters below, this write is not posted to the form's thread.
            set { _fileId = value; }
        }
        /// <summary>
        /// 单位 字节
        /// </summary>
        public long fileSize
        {
            get { return _fileSize; }
        }
        /// <summary>
        /// 系统号
        /// </summary>
        public string assono
        {
            get { return _assono; }
        }
        /// <summary>
        /// 系统名
        /// </summary>
        public string sysname
        {
            get { return _sysname; }
        }

        /// <summary>
        /// 是否需要保存上传后的访问路径到OS_DOC_OSS表中
        /// </summary>
        public string isSaveExp
        {
            get { return _isSaveExp; }
            set { _isSaveExp = value; }
        }

        /// <summary>
        /// 文件重试发送次数
        /// </summary>
        public int retrytimes
        {
            get { return _retrytimes; }
            set { _retrytimes = value; }
        }

        /// <summary>
        /// cookies
        /// </summary>
        public string cookies
        {
            get { return _cookies; }
            set { _cookies = value; }
        }
        /// <summary>
        /// 是否删除原文件
        /// </summary>
        public string del
        {
            get { return _del; }
        }

        /// <summary>
        /// 替换已经存在的文件 Y：替换，N：不替换
        /// </summary>
        public string replace
        {
            get { return _replace; }
            set
            {
                if (FormStaticCache.mainForm == null)
                {
                    _replace = value;
                    return;
                }
                // BeginInvoke returns without waiting, so the field changes only when the form's
                // thread runs the delegate.
                FormStaticCache.mainForm.BeginInvoke(new MethodInvoker(delegate { _replace = value; }));
            }
        }
        /// <summary>
        /// 已上传的长度
        /// </summary>
        public long finishSize
        {
            get { return _finishSize; }
            set
            {
                if (FormStaticCache.mainForm == null)
                {
                    // The backing field is a long, like fileSize, so files over 2 GB are tracked.
                    this._finishSize = value;
                    return;
                }
                // The write is queued to the UI thread.
                FormStaticCache.mainForm.BeginInvoke(new MethodInvoker(delegate { this._finishSize = value; }));
            }
        }
        /// <summary>
        /// 返回的信息
        /// </summary>
        public string msg
        {
            get { return _msg; }
            set
            {
                if (FormStaticCache.mainForm == null)
                {
                    this._msg = value;
                    return;
                }
                FormStaticCache.mainForm.BeginInvoke(new MethodInvoker(delegate { this._msg = value; }));
            }
        }
        /// <summary>
        /// 开始时间
        /// </summary>
        public object startTime
        {
            // Typed as object so it can return text while status is 0 and a formatted time
            // otherwise; the setter casts to DateTime, so any other value type throws
            // InvalidCastException.
            get { return _status == 0 ? "尚未开始!" : _startTime.ToString("yyyy-MM-dd HH:mm:ss"); }
            set
            {
                if (FormStaticCache.mainForm == null)
                {
                    this._startTime = (DateTime)value;
                    return;
                }
                FormStaticCache.mainForm.BeginInvoke(new MethodInvoker(delegate { this._startTime = (DateTime)value; }));
            }
        }
        /// <summary>
        /// 结束时间
        /// </summary>
        public object finishTime
        {
            // Same pattern as startTime: text while status is 0, otherwise the finish time
            // formatted as "yyyy-MM-dd HH:mm:ss".
            get { return _status == 0 ? "尚未完结!" : _finishTime.ToString("yyyy-MM-dd HH:mm:ss"); }
            set
            {
                if (FormStaticCache.mainForm == null)
                {
                    this._finishTime = (DateTime)value;
                    return;
                }
                FormStaticCache.mainForm.BeginInvoke(new MethodInvoker(delegate { this._finishTime = (DateTime)value; }));
            }
        }

        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime finishTime0
        {
            // Raw finish time for callers that need a DateTime rather than display text.
            get { return _finishTime; }
        }
        /// <summary>
        /// 上传状态
        /// </summary>
        public string status
        {
            get
            {
                // Maps the integer codes to labels; 0 and any code not listed, such as 20, read as
                // "准备上传".
                switch (_status)
                {
                    case -30:
                        return "未知的错误";                       
                    case -20:
                        return "认证失败";                        
                    case -10:
                        return "传输出错";                        
                    case 10:
                        return "上传中";                        
                    case 30:
                        return "上传完成";                        
                    default:
                        return "准备上传";                     
                }
            }
            set
            {
                if (FormStaticCache.mainForm == null)
                {
                    // Convert.ToInt32 accepts both 30 and "30", but the getter returns the label,
                    // so the code cannot be read back through this property.
                    this._status = Convert.ToInt32(value);
                    return;
                }
                FormStaticCache.mainForm.BeginInvoke(new MethodInvoker(delegate { this._status = Convert.ToInt32(value); }));
            }
        }
        /// <summary>
        /// 上传速度
        /// </summary>
        public string speed
        {
            get { 
                if(_status == 0){
                    return "0";
                }else if(_status == 10){
                    TimeSpan ts = DateTime.Now - _startTime;
                    // One second is added so the divisor is never zero; e.g. 2,048,000 bytes after
                    // 9.5 s gives (int)9.5 + 1 = 10 s, 204,800 B/s, 200 KB/s.
                    int second = (int)ts.TotalSeconds + 1;
                    double speed = (1.0 * finishSize / second) / 1024L;
                    return string.Format("{0} KB/s", Math.Round(speed, 2));
                }else if (_status == 30 || _status == -10 || _status == -20 || _status == -30)
                {
                    // For finished or failed uploads the span is fixed at finish minus start, so
                    // the figure stops changing.
                    TimeSpan ts = _finishTime - _startTime;
                    int second = (int)ts.TotalSeconds + 1;
                    double speed = (1.0*finishSize / second) / 1024L;
                    return string.Format("{0} KB/s",Math.Round(speed,2));
                }else{
                               // Only codes outside the listed ones reach this branch.
                               return "0";
                }
            }
        }
        /// <summary>
        /// 剩余时间
        /// </summary>
        public string remaining
        {
            get {
                if (_status == 10)
                {
                    TimeSpan ts = DateTime.Now - _startTime;
                    int second = (int)ts.TotalSeconds + 1;
                    // Speed is in bytes per second here; e.g. 200,000 of 1,000,000 bytes after 3.2
                    // s gives 4 s, 50,000 B/s, and 800,000 / 50,000 = 16 seconds.
                    double speed = (1.0f * this.finishSize / second);
                    return string.Format("{0} 秒", Math.Round((fileSize - finishSize) / speed,1));
                }else{
                    // Any status other than 10 shows "-".
                    return "-";
                }
            }
        }
        /// <summary>
        /// 进度
        /// </summary>
        public int progressValue
        {
            get
            {
                // Scales progress to the 202-pixel bitmap width, e.g. 512 of 1,024 bytes gives
                // 101.
                int f = (int)(202d * this._finishSize / this._fileSize);
                return f;
            }
        }
        /// <summary>
        /// 进度图
        /// </summary>
        public Image progress
        {
            get
            {
                // Each read builds a new 202×30 bitmap: white background with a bar starting at
                // x=2, 26 pixels high and progressValue wide, shaded vertically from green to
                // gray.
                Bitmap bp = new Bitmap(202, 30);
                Graphics g = Graphics.FromImage(bp);
                g.Clear(Color.White);
                g.FillRectangle(new LinearGradientBrush(new Point(30, 2), new Point(30, 30), Color.Green, Color.Gray), 2, 2, this.progressValue, 26);
                return bp;
            }
        }
        #endregion
    }
}
