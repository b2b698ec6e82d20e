/*
 * Converts the files waiting in a configured temp folder, in parallel, by running each through a
 * converter with a header mapper chosen by the configured system id, writing results to the
 * configured out-box. Processing only goes ahead when the job's configuration is found, has the
 * send-before switch on and names a temp folder. When a file's conversion throws, it is moved into
 * a dated folder under the fail-box, and an XML error response is written into the in-box.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.SW.Event.Task;
using MITEVEX.Imp.IJobConfigService;
using Microsoft.Practices.ServiceLocation;
using Microsoft.SW.Common.LoggerUtility;
using MITEVEX.Imp.MsgHeaderProcessor.Interface;
using MITEVEX.Imp.MsgHeaderProcessor.Impl;
using MITEVEX.Imp.Models;
using System.Xml.Linq;

namespace MITEVEX.Imp.MsgHeaderProcessorJob
{
    /// <summary>
    /// Exported under a contract name with a non-shared policy, so each composition request gets a
    /// new job instance.
    /// </summary>
    [Export("SWMsgHeaderProcessorJob", typeof(Job))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SWMsgHeaderProcessorJob : Job
    {
        #region 成员

        /// <summary>
        /// Resolved through the service locator when the instance is constructed, before ToExecute
        /// runs.
        /// </summary>
        private IJobConfigurationService configurationService = ServiceLocator.Current.GetInstance<IJobConfigurationService>();

        #endregion

        #region  方法重写

        protected override void ToExecute()
        {
            var formSetting = configurationService.GetJobConfiguration(FormSettingSystemId);
            if (formSetting == null)
            {
                LogHelper.Log<SWMsgHeaderProcessorJob>(string.Format("无法读取到配置项：{0}",FormSettingSystemId));
                return;
            }
            // A missing configuration is logged, but a disabled switch returns silently.
            if (!formSetting.SendBeforeEnable) return;
            

            if (string.IsNullOrEmpty(formSetting.TempBox))
            {
                LogHelper.Log<SWMsgHeaderProcessorJob>(string.Format("配置项{0}的TempBox属性为空", FormSettingSystemId));
                return;
            }

            // The temp folder is only created here when HasSendBeforeJob is set; the result of the
            // creation attempt is not checked.
            if (formSetting.HasSendBeforeJob && formSetting.SendBeforeEnable)
                CheckAndCreateFolder(formSetting.TempBox);

            var openFiles = Directory.GetFiles(formSetting.TempBox,"*.*");//打开未转换的报文
            if (openFiles == null || openFiles.Length == 0) return;

            // A single mapper instance, keyed by the configured system id, is shared by every
            // parallel iteration below.
            var mapper = ServiceLocator.Current.GetInstance<IHeaderMapper>(formSetting.SystemId);//导出指定模型的原文件解析类

            Parallel.ForEach(openFiles, (filePath, state) =>
            {
                // Break does not end the current iteration, so the file in hand is still
                // converted.
                if (IsStop)
                    state.Break();
                try
                {
                    // A new converter per file keeps converter state out of the parallel
                    // iterations.
                    SWMessageConverter converter = new SWMessageConverter();
                    converter.Convert(filePath, formSetting.OutBox, mapper);
                }
                catch (Exception ex)
                {
                    ConvertErrorHandler(filePath, formSetting.FailBox, formSetting.InBox, ex.Message);

                    LogHelper.Log<SWMsgHeaderProcessorJob>(string.Format("非标准报文转换失败，错误信息：\n{0}", ex.ToString()));
                }
            });
        }

        #endregion

        #region  辅助方法

        /// <summary>
        /// 错误处理：移动报文至failbox
        /// </summary>
        /// <param name="srcPath"></param>
        /// <param name="failBox"></param>
        private void ConvertErrorHandler(string srcPath, string failBox, string inBox, string errorMsg = "")
        {
            // Failed files are grouped in one subfolder per local calendar day.
            string failDirectory = Path.Combine(failBox, DateTime.Now.ToString("yyyy-MM-dd"));//按日期存储失败的报文
            if (!Directory.Exists(failDirectory))
                Directory.CreateDirectory(failDirectory);

            // The timestamp suffix keeps repeated failures of the same file name from colliding in
            // the dated folder.
            string failPath = string.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(srcPath), DateTime.Now.ToString("yyyyMMddHHmmssfff"), Path.GetExtension(srcPath));
            // This move is outside the try below, so if it throws, the exception leaves the
            // handler and Parallel.ForEach raises it after the loop as an AggregateException.
            File.Move(srcPath, Path.Combine(failDirectory, failPath));

            try
            {
                XElement errMsg = new FailMessageModel().ErrRespons("0", FailCodeEnum.XMLConvertError.ToString(), "报文格式有误，此报文在舱单报文预处理时发生异常，请确认格式或放置的目录是否正确!\n" + errorMsg);
                // For a source named a.txt, this gives Failed_a followed by a 17-digit timestamp
                // and .xml, placed in the in-box with a literal backslash separator.
                string failMsgPath = string.Format("{0}\\Failed_{1}{2}.xml", inBox, Path.GetFileNameWithoutExtension(srcPath), DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                errMsg.Save(failMsgPath);
            }
            catch (Exception ex)
            {
                // A failure to write the error response is only logged; the source file has
                // already been moved.
                LogHelper.Log<SWMsgHeaderProcessorJob>(string.Format("写入失败逻辑失败，错误信息：\n{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// 检查并创建文件夹
        /// </summary>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        private bool CheckAndCreateFolder(string folderPath)
        {
            // Returns false for an empty path or a failed creation, and true when the folder
            // exists or was created.
            if (string.IsNullOrEmpty(folderPath))
            {
                return false;
            }
            if (!Directory.Exists(folderPath))
            {
                try
                {
                    Directory.CreateDirectory(folderPath);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

    }
}
