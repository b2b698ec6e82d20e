/*
 * Runs receipt processing for one configured form setting. It makes sure the inbox folder exists,
 * and also the temp box when a pre-send job is enabled. It then counts the inbox files by name
 * prefix and publishes those counts to the UI through the event aggregator. Unless the job is
 * stopped, it resolves the receipt processor for the setting's system id and runs it through
 * pre-process, receive and post-process, where each step's resultFlag decides whether the chain
 * goes on. After a full chain it recounts receipts in all subdirectories and publishes again, and
 * any exception in this path is logged rather than rethrown.
 */
using Microsoft.Practices.Prism.PubSubEvents;
using Microsoft.Practices.ServiceLocation;
using Microsoft.SW.Common.LoggerUtility;
using Microsoft.SW.Event;
using Microsoft.SW.Event.Task;
using MITEVEX.Imp.Common;
using MITEVEX.Imp.Common.Event;
using MITEVEX.Imp.Common.Helper;
using MITEVEX.Imp.IFormProcessor;
using MITEVEX.Imp.IJobConfigService;
using MITEVEX.Imp.IJobConfigService.Models;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace MITEVEX.Imp.RetProcessorJob
{
    /// <summary>
    /// The job is exported under the contract name "SWRetProcessorJob", and NonShared gives each
    /// import its own instance, so the counters below belong to a single job.
    /// </summary>
    [Export("SWRetProcessorJob", typeof(Job))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SWRetProcessorJob : Job
    {
        /// <summary>
        /// These are backing fields for the two properties. Setting either property publishes both
        /// current values, so the order of assignment decides what each event carries.
        /// </summary>
        private int ropSendTotalNum;
        private int ropSendRecieptedNum;

        /// <summary>
        /// 发送或者回执总数
        /// </summary>
        public int RopSendTotalNum
        {
            get { return ropSendTotalNum; }
            // Every set publishes an event, even when the value is unchanged.
            set
            {
                ropSendTotalNum = value;
                ShowDecRopSendTotalNum(ropSendTotalNum, ropSendRecieptedNum);
            }
        }

        /// <summary>
        /// 发送或者回执已经回执数
        /// </summary>
        public int RopSendRecieptedNum
        {
            get { return ropSendRecieptedNum; }
            set
            {
                ropSendRecieptedNum = value;
                ShowDecRopSendTotalNum(ropSendTotalNum, ropSendRecieptedNum);
            }
        }

        public SWRetProcessorJob(string formSettingSystemId)
        {
            FormSettingSystemId = formSettingSystemId;
        }

        public SWRetProcessorJob()
        {
        }

        /// <summary>
        /// The processor is resolved by contract name from the service locator. The delegate is
        /// static, so all instances share it.
        /// </summary>
        private static Func<string, ISWRetProcessor> processorFactory =
           (msgType) => { return ServiceLocator.Current.GetInstance<ISWRetProcessor>(msgType); };

        /// <summary>
        /// 表格操作接口服务
        /// </summary>
        private static IJobConfigurationService configurationService = ServiceLocator.Current.GetInstance<IJobConfigurationService>();

        protected override void ToExecute()
        {
            try
            {
                // When the configuration is missing or InBox is empty, the method logs an error
                // and returns before any counts are published.
                var item = configurationService.GetJobConfiguration(FormSettingSystemId);
                if (item == null)
                {
                    LogHelper.Log<SWRetProcessorJob>(string.Format("无法读取到配置项：{0}", this.FormSettingSystemId), LogCategory.Error);
                    return;
                }
                if (string.IsNullOrEmpty(item.InBox))
                {
                    LogHelper.Log<SWRetProcessorJob>(string.Format("配置项{0}的InBox属性为空", this.FormSettingSystemId), LogCategory.Error);
                    return;
                }
                // The return value is ignored. If the inbox cannot be created, Directory.GetFiles
                // below throws and the catch logs the exception.
                CheckAndCreateFolder(item.InBox);
                if (item.HasSendBeforeJob && item.SendBeforeEnable)
                {
                    CheckAndCreateFolder(item.TempBox);
                }
                var files = Directory.GetFiles(item.InBox, "*.*");
                // Only the top-level inbox is searched, and the prefix match is case-sensitive.
                // For example, "Successed_1.xml" counts as sent and "Receipt_1.xml" as a receipt,
                // while other files count toward neither.
                var successFiles = files.Where(p => Path.GetFileName(p).StartsWith("Successed")).ToArray();
                var recieptFiles = files.Where(p => Path.GetFileName(p).StartsWith("Receipt")).ToArray();

                // The receipt count is set before the total, so the UI gets two events. With 5
                // Successed and 3 Receipt files, the first event carries (old total, 3) and the
                // second carries (5, 3).
                RopSendRecieptedNum = recieptFiles.Length;
                RopSendTotalNum = successFiles.Length;

                // When the job is stopped, the counts have already been published, but no
                // processor runs.
                if (IsStop)
                {
                    //停止 不执行回执处理
                    return;
                }
                ProcessItem(item);
            }
            catch (Exception ex)
            {
                LogHelper.Log<SWRetProcessorJob>(ex.ToString(), LogCategory.Error);
            }
        }

        private void ProcessItem(FormSetting formSetting)
        {
            // For example, a SystemId of "ABC" resolves the processor registered as "Receipt.ABC".
            var retProcessor = processorFactory(string.Format("Receipt.{0}", formSetting.SystemId));
            var ele = HeadHelper.GetHeader(formSetting.SystemId);
            if (retProcessor != null)
            {
                FormContext context = new FormContext
                {
                    SystemId = formSetting.SystemId,
                    InBoxPath = formSetting.InBox,
                    RetFormat = formSetting.RetFormat,
                    HasSendBeforeJob = formSetting.HasSendBeforeJob,
                    SendBeforeEnable = formSetting.SendBeforeEnable,
                };
                var result = Dispatch(formSetting, retProcessor, ele, context);
                // A null result means one of the three steps failed, so the receipt count is left
                // as it was.
                if (result != null)
                {
                    //获取回执文件数发给界面
                    RopSendRecieptedNum = Directory.GetFiles(context.InBoxPath, "Receipt*", SearchOption.AllDirectories).Length;
                }
            }
        }

        private void ShowDecRopSendTotalNum(int decRopSendTotalNum, int decRopSendRecieptedNum)
        {
            //通知界面显示发送或回执总数
            EventAggregatorRepository.EventAggregator.GetEvent<SendOrRopNumEvent>().Publish(
                                new SendOrRopNumData()
                                {
                                    SendOrRopTotalNum = decRopSendTotalNum,
                                    SendOrRopNum = decRopSendRecieptedNum,
                                    UniqueKey = this.JobName
                                });
        }
        /// <summary>
        /// Returns false for an empty path or a failed creation, and true when the folder exists or
        /// was created. Exceptions from creation are swallowed.
        /// </summary>
        private bool CheckAndCreateFolder(string folderPath)
        {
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

        /// <summary>
        /// Each step takes the previous step's XElement and returns a new one. The chain stops at
        /// the first step that CheckStepStatus rejects and returns null; otherwise it returns the
        /// PostProcess output.
        /// </summary>
        private static XElement Dispatch(FormSetting setting, ISWRetProcessor retProcessor, XElement ele, FormContext context)
        {
            ele = retProcessor.PreProcess(context);

            LogHelper.Log<SWRetProcessorJob>(context.SystemId + "：第1步：接收前的预处理——结束。", LogCategory.Debug);
            if (!CheckStepStatus("接收前的预处理", ele))
            {
                return null;
            }

            ele = retProcessor.ReceiveMsg(ele);
            LogHelper.Log<SWRetProcessorJob>(context.SystemId + "：第2步：接收回执——结束。", LogCategory.Debug);
            if (!CheckStepStatus("接收回执", ele))
            {
                return null;
            }

            ele = retProcessor.PostProcess(ele, context);
            LogHelper.Log<SWRetProcessorJob>(context.SystemId + "：第3步：接收后的处理——结束。", LogCategory.Debug);
            if (!CheckStepStatus("接收后的处理", ele))
            {
                return null;
            }
            return ele;
        }

        /// <summary>
        /// 用于显示当前业务的运行状态
        /// </summary>
        /// <param name="tip"></param>
        private static void ShowStatus(string tip)
        {
        }

        /// <summary>
        /// A null element, or one without a resultFlag child, counts as success, so a null step
        /// result passes and is handed to the next step. When resultFlag is present, only the exact
        /// value "1" passes; "0" or "true" fails.
        /// </summary>
        private static bool CheckStepStatus(string step, XElement ele)
        {
            if (ele?.Element("resultFlag") != null)
            {
                if (ele?.Element("resultFlag")?.Value == "1")
                {
                    ShowStatus(string.Format("{0} is ok", step));
                    return true;
                }
                else
                {
                    // failInfo is read dynamically through AsDE and is used only in the status
                    // text.
                    string failInfo = ((dynamic)ele.AsDE()).failInfo;
                    ShowStatus(string.Format("{0} is fail, {1}", step, failInfo));
                    return false;
                }
            }
            else
            {
                ShowStatus(string.Format("{0} is ok", step));
                return true;
            }
        }
    }
}
