/// <summary>
/// FolderWatcherJob.cs:读取待发送报文，解压，校验，发送，落地回执
/// </summary>

using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Practices.ServiceLocation;
using Microsoft.SW.Common;
using Microsoft.SW.Common.LoggerUtility;
using LoggerUtility = Microsoft.SW.Common.LoggerUtility;
using Microsoft.SW.Event;
using Microsoft.SW.Event.StatusBar;
using Microsoft.SW.Event.Task;
using MITEVEX.Imp.Common;
using MITEVEX.Imp.Common.Event;
using MITEVEX.Imp.Common.Helper;
using MITEVEX.Imp.IFormProcessor;
using MITEVEX.Imp.IJobConfigService;
using MITEVEX.Imp.IJobConfigService.Models;
using MITEVEX.Imp.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace MITEVEX.Imp.DataFolderWatcherJob
{
    /// <summary>
    /// Exported under the contract name "FolderWatcherJob" with NonShared creation, so each import
    /// gets its own instance and its own counters. Each run reads every file in the configured
    /// OutBox and handles the files in parallel. For each file it either runs the form processor
    /// pipeline or writes a failure receipt. SaveReceipt moves the raw file to a dated SentBox or
    /// FailBox folder, writes the receipt into InBox and marks the file in the static IsMove map,
    /// which is how the run counts it as resolved. The processor factory and the configuration
    /// service come from the service locator and are set up once, in static initializers.
    /// </summary>
    [Export("FolderWatcherJob", typeof(Job))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class FolderWatcherJob : Job
    {
        #region 属性
        /// <summary>
        /// 需要发送总次数（即取到的文件个数）
        /// </summary>
        private volatile int sendTotalNum;
        /// <summary>
        /// 已回执次数（即发送成功与发送失败的次数）
        /// </summary>
        private volatile int sendReslovedNum;
        /// <summary>
        /// 默认是不移动的
        /// </summary>
        private static volatile IDictionary<string, bool> IsMove;
        /// <summary>
        /// 需要发送总次数
        /// </summary>
        public int SendTotalNum
        {
            get
            {
                return sendTotalNum;
            }
            set
            {
                // Setting either counter publishes both current values, so listeners always
                // receive the total and the resolved count as a pair.
                sendTotalNum = value;
                ShowDecSendTotalNum(this.SendTotalNum, this.SendReslovedNum);
            }
        }
        /// <summary>
        /// 已回执次数
        /// </summary>
        public int SendReslovedNum
        {
            get
            {
                 return sendReslovedNum;
            }
            set
            {
                    // Setting the resolved count goes through ShowDecSendTotalNum. ToExecute
                    // resets the backing field directly, so that reset is published only when
                    // SendTotalNum is set afterwards.
                    sendReslovedNum = value;
                    ShowDecSendTotalNum(this.SendTotalNum, this.SendReslovedNum);  
            }
        }
        #endregion
 
        /// <summary>
        /// 表单处理器
        /// </summary>
        private static Func<string, ISWFormProcessor> processorFactory = msgType => ServiceLocator.Current.GetInstance<ISWFormProcessor>(msgType);
        /// <summary>
        /// 配置服务
        /// </summary>
        private static IJobConfigurationService configurationService = ServiceLocator.Current.GetInstance<IJobConfigurationService>();

        /// <summary>
        /// The system id chosen here is the key ToExecute uses to look up the FormSetting. The
        /// parameterless constructor leaves FormSettingSystemId as it is.
        /// </summary>
        public FolderWatcherJob(string formSettingSystemId)
        {
            this.FormSettingSystemId = formSettingSystemId;
        }

        public FolderWatcherJob()
        {
        }

        /// <summary>
        /// Reads the configuration, makes sure the working folders exist, then processes the OutBox
        /// files in parallel. Any exception that reaches this level, including one thrown out of
        /// Parallel.ForEach, is logged here and ends the run.
        /// </summary>
        protected override void ToExecute()
        {
            try
            {
                //1.检查配置文件中是否存在对应的SystemId配置数据
                string userPin = "";
                // The userPin returned through the out parameter is the fallback card PIN for
                // every file, used whenever the login data has no UserPin.
                FormSetting formSetting = (configurationService.GetJobConfiguration(this.FormSettingSystemId, out userPin));
                // A missing configuration stops the run before any folder is created or any file
                // is read.
                if (formSetting == null)
                {
                    LoggerUtility.LogHelper.Log<FolderWatcherJob>(string.Format("无法读取到配置项：{0}", this.FormSettingSystemId), LogCategory.Error);
                    return;
                }

                //1.检查文件录入目录存在情况，录入目录不存在，则不允许运行
                //通过 Input文件夹下的文件 发送
                if (string.IsNullOrEmpty(formSetting.OutBox))
                {
                    LoggerUtility.LogHelper.Log<FolderWatcherJob>(string.Format("配置项{0}的OutBox属性为空", this.FormSettingSystemId), LogCategory.Error);
                    return;
                }
                // Each call does nothing for an empty path and otherwise creates the folder if it
                // is missing. TempBox is created only when both send-before flags are true.
                this.CheckAndCreateFolder(formSetting.OutBox);
                this.CheckAndCreateFolder(formSetting.SentBox);
                this.CheckAndCreateFolder(formSetting.FailBox);
                this.CheckAndCreateFolder(formSetting.InBox);
                if(formSetting.HasSendBeforeJob && formSetting.SendBeforeEnable)
                {
                    this.CheckAndCreateFolder(formSetting.TempBox);
                }
                /////***************  开启并行处理  ***********//////
                // Progress counts this run's files only.
                this.sendReslovedNum = 0;
                // "*.*" lists every file directly in OutBox, but not files in subfolders.
                // ProcessFile later skips any file that is not .zip or .xml.
                var sourceFiles = Directory.GetFiles(formSetting.OutBox, "*.*");
                // With no files, the total is set to 0, which publishes 0/0 and clears the
                // previous run's progress display.
                if (sourceFiles == null || sourceFiles.Length == 0)
                {
                    this.SendTotalNum = 0;
                    return;
                }
                // This setter publishes the new total together with the resolved count that was
                // just reset to 0. Example: 5 files give 5/0 before any worker starts.
                this.SendTotalNum = sourceFiles.Length;
                // The degree of parallelism comes from configuration. -1 means no limit. 0 makes
                // ParallelOptions throw, and that exception lands in the catch at the end of this
                // method.
                ParallelOptions parallelOption = new ParallelOptions() { MaxDegreeOfParallelism = formSetting.MaxDegreeOfParallelism };
                // A fresh map is created for each run. Keys are the full paths returned by
                // GetFiles. Values start false, and SaveReceipt sets a value to true once the
                // receipt for that file is written.
                IsMove = new ConcurrentDictionary<string, bool>();
                Parallel.ForEach(sourceFiles, parallelOption, (file, state) =>
                {
                    // IsStop is checked as each file starts. Break tells Parallel.ForEach not to
                    // begin iterations after this one.
                    if (this.IsStop)
                    {
                        state.Break();
                    }
                    // A file that ends without a receipt keeps the value false and is not counted.
                    // This covers an unsupported extension, a pipeline that ends with no
                    // resultFlag, or an exception caught in ProcessFile.
                    IsMove.Add(file, false);
                    FolderWatcherJob.ProcessFile(formSetting, file, userPin);
                    if (IsMove.ContainsKey(file))
                    {
                        // Interlocked keeps the count correct when several workers finish at the
                        // same moment. The event then reads both fields again, so the published
                        // pair may already include an increment made by another worker.
                        if (IsMove[file] && Interlocked.Increment(ref this.sendReslovedNum) > 0)
                        {
                            this.ShowDecSendTotalNum(this.sendTotalNum, this.sendReslovedNum);
                        }
                    } 
                });
                /////***************  关闭并行处理  ***********//////
            }
            catch (Exception ex)
            {
                // Only ex.Message is logged, with no stack trace.
                LoggerUtility.LogHelper.Log<FolderWatcherJob>(ex.Message, LogCategory.Error);
            }
        }

        /// <summary>
        /// Loads the file into an XElement according to its extension, then checks SWImpHead and
        /// MsgType. It then resolves the processor for SystemId.FormId, rebuilds the context with
        /// the user data from the login, and hands the first element under SWImpData to Dispatch.
        /// Each early failure builds a FailMessageModel response and passes it to SaveReceipt, so
        /// that file still gets a receipt and is moved.
        /// </summary>
        private static void ProcessFile(FormSetting setting, string file, string userPin)
        {
            // This header is filled from SWImpHead further down. Receipts written before that
            // point use context.Header, whose CopMsgId is the full file path.
            var header = new Header();
            var tempFolder = file;

            var extension = Path.GetExtension(file);
            XElement body = null;

            // LoginInfo is dynamic, so its members are resolved at run time. The context
            // initializer below sits outside any try here, so a missing member propagates to
            // ToExecute.
            dynamic LoginInfo = ServiceLocator.Current.GetInstance<DynamicObject>("DataLayer");
            var IsHasPDF = false;

            ///< 构建上下文
            FormContext context = new FormContext
            {
                Header = new Header()
                {
                    CopMsgId = file,
                },
                TempPath = tempFolder,
                ClientId = LoginInfo.ClientInformation.HDInfo.ClientID,
                UserId = string.Empty,
                PlatId = string.Empty,
                CardPin = LoginInfo.UserPin ?? userPin,
                Format2Server = setting.MsgFormat,
                FormId = setting.FormId.ToUpper(),
                SystemId = setting.SystemId.ToUpper(),
                SentBoxPath = setting.SentBox,
                FailBoxPath = setting.FailBox,
                RawMessageFileName = file
            };

            // The extension is lower-cased before the comparison, so ".ZIP" and ".Xml" also match.
            if (extension.ToLower() == ".zip")
            {
                ///< 如果有压缩文件，则需要先解压缩。
                //设置临时的解压缩目录
                tempFolder = Path.Combine(Path.GetTempPath(), setting.SystemId + "Temp", Path.GetFileNameWithoutExtension(file));
                // Example: C:\out\a.zip with SystemId "ABC" is extracted to <temp>\ABCTemp\a.
                // SaveReceipt deletes that folder later because the raw file ends in .zip.
                context.TempPath = tempFolder;
                var unZipFileName = file;
                try
                {
                    // If extraction fails, a failure receipt is written and the raw zip is moved
                    // to FailBox.
                    ZipHelper.Extract(unZipFileName, tempFolder);
                }
                catch (Exception ex)
                {
                    //zip解压读取错误
                    var error = "解压缩失败，请使用正确的zip文件。";
                    XElement failResource = new FailMessageModel().ErrRespons("0", FailCodeEnum.CheckFormatFail.ToString(), error, string.Empty);
                    SaveReceipt(setting, context, failResource);
                    LoggerUtility.LogHelper.Log<FolderWatcherJob>("解压缩失败：" + ex.Message.ToString(), LogCategory.Trace);
                    return;
                }
                ShowStatus(string.Format("{0} extract to {1} ok", file, tempFolder));
                //读取解压缩的文件目录中的xml文件，并读取其中的数据
                var extractedFiles = Directory.GetFiles(tempFolder, string.Format("*.{0}", "xml"));
                // Exactly one .xml file must sit at the top level of the extracted folder. Zero
                // files or several files both produce a failure receipt, and files in subfolders
                // are not searched.
                if (extractedFiles.Count() != 1)
                {
                    //zip解压读取错误
                    var error = "错误的报文数";
                    header.CopMsgId = Path.GetFileNameWithoutExtension(file);
                    XElement failResponse = new FailMessageModel().ErrRespons("0", FailCodeEnum.CheckFormatFail.ToString(), error, string.Empty);
                    SaveReceipt(setting, context, failResponse);
                    LoggerUtility.LogHelper.Log<FolderWatcherJob>("读取zip文件时，发现报文数量错误（大于1份）", LogCategory.Trace);
                    return;
                }
                var dataFile = extractedFiles.First();
                var content = File.ReadAllText(dataFile);
                try
                {
                    // The reader uses SafeReaderSettings, so a DOCTYPE in the message is skipped
                    // and nothing external is loaded while parsing.
                    using (var reader = XmlReader.Create(dataFile, SafeReaderSettings()))
                    {
                        body = XElement.Load(reader);
                    }
                }
                catch (Exception ex)
                {
                    LoggerUtility.LogHelper.Log<FolderWatcherJob>(string.Format("zip类型文件，Load报文文件发生异常：{0} \n {1}", ex.Message, ex.StackTrace), LogCategory.Error);
                    XElement failResponse = new FailMessageModel().ErrRespons("0", FailCodeEnum.CheckFormatFail.ToString(), ex.Message.ToString(), string.Empty);
                    SaveReceipt(setting, context, failResponse);
                    return;
                }
            }
            else if (extension.ToLower() == ".xml")
            {
                try
                {
                    using (var reader = XmlReader.Create(file, SafeReaderSettings()))
                    {
                        body = XElement.Load(reader);
                    }
                }
                catch (Exception ex)
                {
                    LoggerUtility.LogHelper.Log<FolderWatcherJob>(string.Format("xml类型文件，Load报文文件发生异常：{0} \n {1}", ex.Message, ex.StackTrace), LogCategory.Error);
                    XElement failResponse = new FailMessageModel().ErrRespons("0", FailCodeEnum.CheckFormatFail.ToString(), ex.Message.ToString(), string.Empty);
                    SaveReceipt(setting, context, failResponse);
                    return;
                }
            }
            else
            {
                // Any other extension returns with no receipt and no move. The file stays in
                // OutBox, is listed again on the next run, and its IsMove value stays false.
                return;
            }

            // Element names are matched without a namespace, so an SWImpHead inside an XML
            // namespace is not found and the file fails here.
            XElement eleHead = body.Element("SWImpHead");
            if (eleHead != null)
            {
                // A missing MsgType becomes an empty string, which Enum.IsDefined does not accept,
                // so the file gets the MsgType failure receipt.
                header.MsgType = eleHead.Element("MsgType") != null ? eleHead.Element("MsgType").Value : string.Empty;
                if (!IsValidMsgType(header.MsgType, setting.SystemId))
                {
                    string strError = "MsgType错误，请检查XML的数据。";
                    LoggerUtility.LogHelper.Log<FolderWatcherJob>(strError, LogCategory.Trace);
                    XElement errResponse = new FailMessageModel().ErrRespons("0", FailCodeEnum.CheckFormatFail.ToString(), strError, string.Empty);
                    SaveReceipt(setting, context, errResponse);
                    return;
                }
                // Missing header children become empty strings, not null. FunctionCode is later
                // part of the receipt file name.
                header.FunctionCode = eleHead.Element("FunctionCode") != null ? eleHead.Element("FunctionCode").Value : string.Empty;
                header.Compress = eleHead.Element("Compress") != null ? eleHead.Element("Compress").Value : string.Empty;
                header.Format = eleHead.Element("Format") != null ? eleHead.Element("Format").Value : string.Empty;
                header.Version = eleHead.Element("Version") != null ? eleHead.Element("Version").Value : string.Empty;
                // The CopMsgId from the XML replaces the file path. From here on, SaveReceipt
                // names the receipt after this value, with its extension removed.
                header.CopMsgId = eleHead.Element("CopMsgId") != null ? eleHead.Element("CopMsgId").Value : string.Empty;
            }
            else
            {
                string strError = "SWImpHead错误，请检查XML的数据。";
                LoggerUtility.LogHelper.Log<FolderWatcherJob>(strError, LogCategory.Trace);
                XElement errResponse = new FailMessageModel().ErrRespons("0", FailCodeEnum.CheckFormatFail.ToString(), strError, string.Empty);
                SaveReceipt(setting, context, errResponse);
                return;
            }
            ///< 找到处理器
            var formProcessor = processorFactory(setting.SystemId.ToUpper() + "." + setting.FormId.ToUpper());
            // The processor was resolved just above with an upper-cased key, for example SystemId
            // "abc" and FormId "f1" give "ABC.F1". That lookup is outside the try, so a failed
            // resolution propagates to ToExecute.
            ShowStatus("Get ISWFormProcessor ok");
            ///< 从报文中解析出用户信息
            try
            {
                // The user's XML is turned into a dynamic object. accountVO.accountName and
                // accountVO.extendAttributes.platId must be present, otherwise an exception goes
                // to the catch below, which only logs it: no receipt is written and the file stays
                // in OutBox.
                dynamic user = MITEVEX.Imp.Common.Helper.XElementHelper.AsDE((XElement)LoginInfo.User.XmlInfo);

                // The rebuilt context carries the parsed header. Its FormId comes from the
                // message's MsgType rather than from setting.FormId, even though the processor was
                // chosen by setting.FormId.
                context = new FormContext
                {
                    Header = header,
                    TempPath = tempFolder,
                    ClientId = LoginInfo.ClientInformation.HDInfo.ClientID,
                    UserId = user.accountVO.accountName,
                    PlatId = user.accountVO.extendAttributes.platId,
                    CardPin = LoginInfo.UserPin ?? userPin,
                    Format2Server = setting.MsgFormat,
                    FormId = header.MsgType.ToUpper(),
                    SystemId = setting.SystemId.ToUpper(),
                    SentBoxPath = setting.SentBox,
                    FailBoxPath = setting.FailBox,
                    RawMessageFileName = file,
                    IsHasPDF = IsHasPDF,
                    IsPdfCheck = setting.IsPdfCheck
                };

                XElement swImpData=null;
                if (body.Element("SWImpData")!=null)
                {
                    // FirstNode is the first child node of any kind. SafeReaderSettings drops
                    // whitespace-only nodes, so indentation before the first element does not
                    // count. A comment or non-empty text in first place gives null, and Dispatch
                    // turns that into a failure receipt.
                    swImpData = body.Element("SWImpData").FirstNode as XElement;
                }
                Dispatch(setting, formProcessor, swImpData, context);

            }
            catch (Exception ex)
            {
                // Exceptions from Dispatch or from building the context are only logged. The raw
                // file is not moved and no receipt is written.
                LoggerUtility.LogHelper.Log<FolderWatcherJob>(string.Format("{0} \n {1}", ex.Message, ex.StackTrace), LogCategory.Error);
            }
        }

        /// <summary>
        /// Runs the processor steps in a fixed order, and each step receives the element returned
        /// by the previous one. Steps 1 to 4 and step 7 run only when their setting flag is true;
        /// steps 5 and 6 always run. After any step, the mere presence of a resultFlag child,
        /// whatever its value, ends the pipeline and sends that element to SaveReceipt. If the last
        /// step that runs returns no resultFlag, no receipt is written.
        /// </summary>
        private static void Dispatch(FormSetting setting, ISWFormProcessor formProcessor, XElement body, FormContext context)
        {
            XElement ele = null;

            // A null body means SWImpData was missing or its first node was not an element.
            if (body == null)
            {
                string strError = "未解析到有效数据";
                XElement failResponse = new FailMessageModel().ErrRespons("0", FailCodeEnum.CheckFormatFail.ToString(), strError, string.Empty);
                SaveReceipt(setting, context, failResponse);
                LoggerUtility.LogHelper.Log<FolderWatcherJob>(string.Format("第0步：数据不存在（报文）\n {0}", failResponse.ToString()), LogCategory.Trace);
                return;
            }
            ele = body;
            // A format check that returns an element without resultFlag lets the pipeline continue
            // with that element.
            if (setting.IsFormatCheck)
            {
                ///< 校验数据格式.
                ele = formProcessor.Step1_MsgFormatVerify(ele,context);
                LoggerUtility.LogHelper.Log<FolderWatcherJob>(context.Header.CopMsgId + "：第1步：报文校验——结束。", LogCategory.Trace);
                ///< 数据格式校验通过。接下来进行字段校验。
                ShowStepStatus("报文格式校验",ele);
                if (ele.Element("resultFlag") != null)
                {
                    SaveReceipt(setting, context, ele);
                    return;
                }
            }
            if (setting.IsBizCheck)
            {
                ///< 校验数据.
                ele = formProcessor.Step2_BizCheck_Optional(ele,context);
                LoggerUtility.LogHelper.Log<FolderWatcherJob>(context.Header.CopMsgId + "：第2步：业务校验——结束。", LogCategory.Trace);
                ///< 数据校验通过。
                ShowStepStatus("业务逻辑检查",ele);
                if (ele.Element("resultFlag") != null)
                {
                    SaveReceipt(setting, context, ele);
                    return;
                }
            }

            if (setting.IsPreProcess)
            {
                ///< 业务报文预处理
                ele = formProcessor.Step3_PreProcess_Optional(ele, context);
                LoggerUtility.LogHelper.Log<FolderWatcherJob>(context.Header.CopMsgId + "：第3步：报文预处理——结束。", LogCategory.Trace);
                ///< 业务报文预处理通过。接下来进行字段校验。
                ShowStepStatus("报文预处理",ele);
                if (ele.Element("resultFlag") != null)
                {
                    SaveReceipt(setting, context, ele);
                    return;
                }
            }
            if (setting.IsBizSignature)
            {
                ///< 业务签名.
                ele = formProcessor.Step4_BizSignature_Optional(ele, context);
                LoggerUtility.LogHelper.Log<FolderWatcherJob>(context.Header.CopMsgId + "：第4步：业务签名——结束。", LogCategory.Trace);
                ///< 业务签名通过。接下来进行字段校验。
                ShowStepStatus("业务签名",ele);
                if (ele.Element("resultFlag") != null)
                {
                    SaveReceipt(setting, context, ele);
                    return;
                }
            }
            
            ///< 转换报文结构并序列化
            ele = formProcessor.Step5_MsgConvert_Required(ele,context);
            LoggerUtility.LogHelper.Log<FolderWatcherJob>(context.Header.CopMsgId + "：第5步：报文拼装——结束。", LogCategory.Trace);
            ///< 转换报文结构通过。接下来进行字段校验。
            ShowStepStatus("报文格式转换",ele);
            if (ele.Element("resultFlag") != null)
            {
                SaveReceipt(setting, context, ele);
                return;
            }
            ///< 发送数据
            XElement eleOriginalResponse = null;
            // Step6 returns both its result and, through the out parameter, the server's original
            // response. Step7 needs that original response.
            ele = formProcessor.Step6_Send_Required(ele, context, out eleOriginalResponse);
            LoggerUtility.LogHelper.Log<FolderWatcherJob>(context.Header.CopMsgId + "：第6步：报文发送——结束。", LogCategory.Trace);
            ///< 发送数据通过。接下来进行字段校验。
            ShowStepStatus("报文发送", ele);
            // When post-processing is enabled, the send result is not saved here even if it has a
            // resultFlag; step 7 decides instead.
            if (ele.Element("resultFlag") != null && !setting.IsPostProcess)
            {
                SaveReceipt(setting, context, ele);
                return;
            }

            if (setting.IsPostProcess)
            {
                ///< 发送后处理
                ele = formProcessor.Step7_PostProcess_Optional(eleOriginalResponse, ele,context);
                LoggerUtility.LogHelper.Log<FolderWatcherJob>(context.Header.CopMsgId + "：第7步：报文发送后处理——结束。", LogCategory.Trace);
                ///< 发送通过。接下来进行字段校验。
                ShowStepStatus("发送后处理", ele);
                if (ele.Element("resultFlag") != null)
                {
                    SaveReceipt(setting, context, ele);
                    return;
                }
            }
        }

        /// <summary>
        /// 显示在状态栏最左侧
        /// </summary>
        /// <param name="tip"></param>
        private static void ShowStatus(string tip)
        {
            // Publishes the text to the status bar through the shared event aggregator, with an
            // empty module name.
            EventAggregatorRepository.EventAggregator.GetEvent<StatusContentEvent>().Publish(new StatusContentEventData
            {
                ModuleName = "",//插件名称
                Content = tip//状态栏信息
            });
        }
        //显示详细信息
        private static void ShowStepStatus(string step,XElement ele)
        {
            // A resultFlag of "1" counts as success. Any other value reads failInfo through a
            // dynamic conversion of the element. An element without resultFlag is shown as ok,
            // because the pipeline goes on.
            if (ele.Element("resultFlag")!=null)
            {
                if (ele.Element("resultFlag").Value=="1")
                {
                    ShowStatus(string.Format("{0} is ok", step));
                }
                else
                {
                    string failmsg = ((dynamic)XElementHelper.AsDE(ele)).failInfo;
                    ShowStatus(string.Format("{0} is fail, {1}", step, failmsg));
                }
            }
            else
            {
                ShowStatus(string.Format("{0} is ok", step));
            }
        }

        /// <summary>
        /// 1.写回执文件 2.移动备份文件
        /// </summary>
        /// <param name="setting"></param>
        /// <param name="context"></param>
        /// <param name="ele"></param>
        /// <param name="stepName"></param>
        private static void SaveReceipt(FormSetting setting, FormContext context, XElement ele, string stepName = null)
        {
            // Order of work: move the raw file according to resultFlag, delete the zip extraction
            // folder, write the receipt into InBox, then mark the file as resolved in IsMove.
            LoggerUtility.LogHelper.Log<FolderWatcherJob>(context.Header.CopMsgId + "：报文回执落地——开始。", LogCategory.Trace);
            if (!string.IsNullOrEmpty(stepName))
            {
                ShowStatus(string.Format("{0} bad", stepName));
            }
            // Before the header is parsed, CopMsgId is the full raw path, so this gives the raw
            // file's name. After parsing, it is the message's own CopMsgId without extension.
            var cleanFileName = Path.GetFileNameWithoutExtension(context.Header.CopMsgId);
            LoggerUtility.LogHelper.Log<FolderWatcherJob>(string.Format("判断是否需要做文件移动处理->{0}", ele.Element("resultFlag") != null), LogCategory.Trace);
            if (ele.Element("resultFlag")!=null)
            {
                DateTime dtNow = DateTime.Now;

                string flag = ele.Element("resultFlag").Value;
                string newBackupFileName = string.Empty; //备份文件的名称

                // The raw file may already be gone. In that case nothing is moved and the backup
                // name stays empty.
                bool hasOriRawMessage = File.Exists(context.RawMessageFileName);
                if (hasOriRawMessage)
                {
                    // Example: a.xml becomes a_<yyyyMMddHHmmssfff>.xml (24-hour clock).
                    newBackupFileName = Path.GetFileNameWithoutExtension(context.RawMessageFileName) +"_"+dtNow.ToString("yyyyMMddHHmmssfff")+ Path.GetExtension(context.RawMessageFileName);
                }
                //发送错误后移动原始报文文件到错误目录
                if (flag == "0" & hasOriRawMessage && !string.IsNullOrEmpty(context.FailBoxPath) && Directory.Exists(context.FailBoxPath))
                {
                    // Flag "0" moves the raw file into a yyyy-MM-dd subfolder of FailBox, and only
                    // when FailBox is configured and exists. A flag other than "0" or "1" leaves
                    // the raw file in OutBox.
                    string newfilePath = Path.Combine(MakeDirPathByDate(dtNow, context.FailBoxPath), newBackupFileName);
                    File.Move(context.RawMessageFileName, newfilePath);
                    LoggerUtility.LogHelper.Log<FolderWatcherJob>("发送错误后移动原始报文文件到错误目录", LogCategory.Trace);
                }
                //发送正确后移动原始报文文件到已发送目录
                if (flag == "1" & hasOriRawMessage && !string.IsNullOrEmpty(context.SentBoxPath) && Directory.Exists(context.SentBoxPath))
                {
                    // Flag "1" moves the raw file the same way into a dated subfolder of SentBox.
                    string newfilePath = Path.Combine(MakeDirPathByDate(dtNow, context.SentBoxPath), newBackupFileName);
                    File.Move(context.RawMessageFileName, newfilePath);
                    LoggerUtility.LogHelper.Log<FolderWatcherJob>("发送正确后移动原始报文文件到已发送目录", LogCategory.Trace);
                }
            }
            //删除zip文件的解压文件（如果有的话）
            var ZipPath = context.RawMessageFileName;
            var extension = Path.GetExtension(ZipPath);
            var fileName = Path.GetFileName(ZipPath);
            LoggerUtility.LogHelper.Log<FolderWatcherJob>(string.Format("判断原始文件[{0}]是否是zip文件->{1}", fileName, extension?.ToLower() == ".zip"), LogCategory.Trace);
            // Only .zip raw files have an extraction folder. For .xml files TempPath is the raw
            // file path itself, and Directory.Exists is false for a file path.
            if (extension?.ToLower() == ".zip" && Directory.Exists(context.TempPath))
            {
                try
                {
                    // The recursive delete removes everything extracted. If it fails, the failure
                    // is only logged and the receipt is still written.
                    Directory.Delete(context.TempPath, true);
                    LoggerUtility.LogHelper.Log<FolderWatcherJob>(string.Format("zip文件[{0}]解压的临时目录已删除", fileName), LogCategory.Trace);
                }
                catch (Exception ex)
                {
                    LoggerUtility.LogHelper.Log<FolderWatcherJob>(string.Format("zip文件[{0}]解压的临时目录删除失败，原因: {1}",fileName, ex.Message), LogCategory.Trace);
                }
            }
            //判断是成功的回执还是失败的回执，然后写回执文件
            string strResource = string.Empty;
            // Only the value "1" gives a Successed_ receipt. Every other value gives a Failed_
            // receipt.
            if (ele.Element("resultFlag").Value == "1")
            {
                strResource = @"{0}\Successed_{1}({2}_{3})_{4}.xml";
                // RetFormat is compared, ignoring case, with the enum name "XML".
                if (EnumFormatType.XML.ToString().Equals(setting.RetFormat, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!string.IsNullOrWhiteSpace(ele.Element("retData")?.Value))
                    {
                        XElement eleRetData;
                        // retData holds XML as text. When RetFormat is XML, the text is parsed and
                        // replaced by the parsed element, so the receipt contains real XML and not
                        // escaped text. Text that is not XML stays as it is.
                        try
                        {
                            using (var reader = XmlReader.Create(new StringReader(ele.Element("retData").Value), SafeReaderSettings()))
                            {
                                eleRetData = XElement.Load(reader);
                            }
                            // Setting Value to an empty string removes the escaped text, so the
                            // parsed element becomes the only child of retData.
                            ele.Element("retData").Value = string.Empty;
                            ele.Element("retData").Add(eleRetData);
                        }
                        catch (XmlException ex)
                        {
                            LoggerUtility.LogHelper.Log<FolderWatcherJob>("retData不是XML，按文本保存：" + ex.Message, LogCategory.Trace);
                        }
                    }

                }
                LoggerUtility.LogHelper.Log<FolderWatcherJob>("写入成功落地回执xml文件", LogCategory.Trace);
            }
            else
            {
                strResource = @"{0}\Failed_{1}({2}_{3})_{4}.xml";
                LoggerUtility.LogHelper.Log<FolderWatcherJob>("写入失败落地回执xml文件", LogCategory.Trace);
             }
            // Example: InBox C:\in, name a, MsgType T, FunctionCode F gives
            // C:\in\Successed_a(T_F)_<yyyyMMddHHmmssfff>.xml. For early failures MsgType and
            // FunctionCode come from the first header, which set only CopMsgId. The timestamp is a
            // second DateTime.Now reading, separate from the one in the backup name.
            var savePath =string.Format(strResource,setting.InBox, cleanFileName, context.Header.MsgType, context.Header.FunctionCode,
                string.Format("{0}", DateTime.Now.ToString("yyyyMMddHHmmssfff")));
            ele.Save(savePath);
            // Marks the raw file as resolved so that the worker in ToExecute counts it after
            // ProcessFile returns.
            IsMove[context.RawMessageFileName] = true;
            LoggerUtility.LogHelper.Log<FolderWatcherJob>(context.Header.CopMsgId + "：报文回执落地——结束。", LogCategory.Trace);
        }
        //按日期创建备份文件夹
        private static string MakeDirPathByDate(DateTime now, string basePath)
        {
            // Example: base C:\sent gives C:\sent\<yyyy-MM-dd>, taken from the same moment as the
            // backup name. Two workers creating the same folder at once do not fail, because
            // CreateDirectory does nothing for a folder that already exists.
            string dateFolder = Path.Combine(basePath, now.ToString("yyyy-MM-dd"));
            if (!Directory.Exists(dateFolder))
            {
                 Directory.CreateDirectory(dateFolder);
            }
            return dateFolder;
        }
        //校验MsgType是否有效
        private static bool IsValidMsgType(string msgType, string systemID)
        {
            // Example: SystemId "ABC" gives the type "MITEVEX.Imp.Models.ABCEnumMsgType,
            // MITEVEX.Imp.Models". Enum.IsDefined compares the name case-sensitively. It throws
            // if the type cannot be found, and that exception is caught only by ToExecute.
            Type msgTypeEnum = Type.GetType("MITEVEX.Imp.Models." + systemID + "EnumMsgType" + "," + "MITEVEX.Imp.Models");
            return Enum.IsDefined(msgTypeEnum, msgType);
        }
        //显示发送总数与已回执数
        private void ShowDecSendTotalNum(int DecSendTotalNum, int decSendReslovedNum)
        {
            // UniqueKey carries the job name, so listeners can tell apart the counters of several
            // jobs.
            EventAggregatorRepository.EventAggregator.GetEvent<SendOrRopNumEvent>().Publish(new SendOrRopNumData
            {
                SendOrRopTotalNum = DecSendTotalNum,
                SendOrRopNum = decSendReslovedNum,
                UniqueKey = this.JobName
            }); 
        }
 
        /// <summary>
        /// Returns false for an empty path or when creation throws, and true when the folder exists
        /// or was created. ToExecute does not look at the result.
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

        //读取XML时不解析外部实体
        private static XmlReaderSettings SafeReaderSettings()
        {
            // DtdProcessing.Ignore skips a DOCTYPE instead of throwing. IgnoreWhitespace is what
            // lets ProcessFile take FirstNode under SWImpData as an element despite indentation.
            return new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Ignore,
                XmlResolver = null,
                IgnoreWhitespace = true
            };
        }
    }
}
