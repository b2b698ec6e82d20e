/*
 * Builds the task monitoring screen. For every configured form it creates start/stoppable wrappers
 * around scheduled Send, Receive and optional SendBefore jobs, keyed by prefix and system id.
 * Progress events update each wrapper's counts by key. A session-timeout event can stop every
 * running job and then restart the application. Starting or stopping a Send job also toggles its
 * matching SendBefore job through a callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.MefExtensions;
using Microsoft.Practices.Prism.Modularity;
using MITEVEX.Imp.BatchImport.Base;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.ServiceLocation;
using System.Windows;
using System.Collections;
using System.Collections.Concurrent;
using MITEVEX.Interface;
using Microsoft.SW.Event.Task;
using MITEVEX.Imp.IJobConfigService;
using MITEVEX.Imp.IJobConfigService.Models;
using Microsoft.SW.Common.LoggerUtility;
using System.Windows.Threading;
using Microsoft.SW.Event;
using Microsoft.SW.Event.CommunicationServices;
using Microsoft.SW.Common;
using MITEVEX.Imp.Common.Event;

namespace MITEVEX.Imp.BatchImport.ViewModels
{
    [Export]
    public class TaskMonitoringViewModel : ViewModelMain
    {
        /// <summary>
        /// Both services are resolved once, when the type is initialized. The service locator
        /// therefore has to be configured before this view model is first touched.
        /// </summary>
        private static readonly IJobManager jobManager = ServiceLocator.Current.GetInstance<IJobManager>();
        private static readonly IJobConfigurationService jobConfigurationService = ServiceLocator.Current.GetInstance<IJobConfigurationService>();

        private const string SEND_JOB_PREFIX = "Send";
        private const string RECEIVE_JOB_PREFIX = "Receive";
        private const string SEND_BEFORE_JOB_PREFIX = "SendBefore";
        /// <summary>
        /// Stays null when the configuration has no form settings. Keys look like "Send-A1",
        /// "Receive-A1" and "SendBefore-A1" for system id A1.
        /// </summary>
        public IDictionary<string, JobWrapper> JobsWithKey { get; private set; }

        [ImportingConstructor]
        public TaskMonitoringViewModel(IRegionManager regionManager)
        {
            this._regionManager = regionManager;
            // Jobs must exist before the event handlers are subscribed, because those handlers
            // index into JobsWithKey.
            InitializeJobs();
            InitializeTaskMonitoringNumEvents();
        }

        private void InitializeJobs()
        {
            SendConfig sendConfig = jobConfigurationService.GetAllJobConfigurations();
            // With no configuration or no forms, no dictionary is created and no wrappers exist.
            if (sendConfig == null || sendConfig.FormSettings == null || sendConfig.FormSettings.Count == 0)
            {
                return;
            }
            JobsWithKey = new ConcurrentDictionary<string, JobWrapper>();
            foreach (var formSetting in sendConfig.FormSettings)
            {
                // The dash after the prefix keeps keys distinct: "Send-A1" and "SendBefore-A1"
                // differ even though one prefix starts the other.
                var sendJobName = string.Format("{0}-{1}",SEND_JOB_PREFIX, formSetting.SystemId);
                var receiveJobName = string.Format("{0}-{1}",RECEIVE_JOB_PREFIX, formSetting.SystemId);
                var sendBeforeJobName = string.Format("{0}-{1}",SEND_BEFORE_JOB_PREFIX,formSetting.SystemId);
                JobsWithKey[sendJobName] = new JobWrapper(jobManager, formSetting.SystemId, sendJobName, sendConfig.TimeInterval, formSetting.SendJob, (isStart) =>
                {
                    // The lookup happens when the callback runs, not when it is built. This lets
                    // the SendBefore wrapper be added after this Send wrapper, and forms without a
                    // SendBefore job simply do nothing.
                    if (!JobsWithKey.ContainsKey(sendBeforeJobName))
                    {
                        return;
                    }
                    // The configuration is read fresh on each toggle, so a change to
                    // SendBeforeEnable counts from the next start. Stopping Send always stops
                    // SendBefore; starting Send starts SendBefore only when SendBeforeEnable is
                    // true.
                    FormSetting currentFormSetting = jobConfigurationService.GetJobConfiguration(formSetting.SystemId);
                    if (isStart && currentFormSetting.SendBeforeEnable== false)
                    {
                        return;
                    }
                    JobsWithKey[sendBeforeJobName].IsStartedJob = isStart;
                });
                JobsWithKey[receiveJobName] = new JobWrapper(jobManager, formSetting.SystemId, receiveJobName, sendConfig.TimeInterval, formSetting.ReceiveJob);
                if (formSetting.HasSendBeforeJob)
                {
                    JobsWithKey[sendBeforeJobName] = new JobWrapper(jobManager, formSetting.SystemId, sendBeforeJobName, sendConfig.TimeInterval, formSetting.SendBeforeJob);
                }
            }
        }

        private void InitializeTaskMonitoringNumEvents()
        {
            EventAggregatorRepository.EventAggregator.GetEvent<SendOrRopNumEvent>().Subscribe((sendNum) =>
            {
                // The event's UniqueKey has to match one of the generated keys. Setting both
                // counts causes ProcessNum to be recalculated on the bound wrapper.
                JobsWithKey[sendNum.UniqueKey].TotalNum = sendNum.SendOrRopTotalNum;
                JobsWithKey[sendNum.UniqueKey].ResolvedNum = sendNum.SendOrRopNum;
            }, true);
            EventAggregatorRepository.EventAggregator.GetEvent<UserCookieTimeoutEvent>().Subscribe((data) =>
            {
                if (JobsWithKey == null)
                {
                    return;
                }
                bool hasStoped = false;//是否有job被停止
                foreach (var key in JobsWithKey.Keys)
                {
                    var job = JobsWithKey[key];
                    // Stopping a Send job also stops its SendBefore job through the callback. If
                    // that SendBefore job is visited later in the loop, it is already stopped and
                    // is skipped.
                    if (data.IsStopJob && job.IsStartedJob)
                    {
                        hasStoped = true;
                        job.IsStartedJob = false;
                        LogHelper.Log<TaskMonitoringViewModel>(string.Format("{0},停止监控任务(监控标识：{1})！", data.TipMsg, key));
                    }
                }
                // The warning appears only if at least one job was actually stopped. Confirming it
                // relaunches the application and then ends the current process with exit code 0.
                if (hasStoped && MessageBox.Show(string.Format("{0},请退出重新登录！", data.TipMsg), "提示", MessageBoxButton.OK, MessageBoxImage.Warning) == MessageBoxResult.OK)
                {
                    //重启
                    System.Windows.Forms.Application.Restart();
                    Environment.Exit(0);
                }
            }, true);
        }
    }

    /// <summary>
    /// Wraps one scheduled job for binding. It exposes a start/stop flag and progress counts, and
    /// creates the underlying job only on first use.
    /// </summary>
    public class JobWrapper : ViewModelMain
    {
        /// <summary>
        /// The job is created and configured on the first Value read, which is the first
        /// IsStartedJob assignment. No job is created before that.
        /// </summary>
        private Lazy<Job> lazyJob;
        private bool isStartedJob;
        private IJobManager jobManager;
        private Action<bool> jobStopOrStartCallBack;
        /// <summary>
        /// Starting resumes the job and registers it with the job manager; stopping pauses it and
        /// unregisters it. The callback runs after that, and the change is announced last. The
        /// setter does all of this even when the value is unchanged.
        /// </summary>
        public bool IsStartedJob
        {
            get { return isStartedJob; }
            set
            {
                this.isStartedJob = value;
                if (this.isStartedJob)
                {
                    this.lazyJob.Value.Resume();
                    this.jobManager.AddJob(this.lazyJob.Value);
                }
                else
                {
                    this.lazyJob.Value.Pause();
                    this.jobManager.RemoveJob(this.lazyJob.Value);
                }
                if (jobStopOrStartCallBack != null)
                {
                    jobStopOrStartCallBack(this.isStartedJob);
                }
                RaisePropertyChanged("IsStartedJob");
            }
        }

        private int totalNum;
        public int TotalNum
        {
            get { return totalNum; }
            set
            {
                // TotalNum is always announced, but ProcessNum only when the value really changed.
                bool isChanged = totalNum != value;
                totalNum = value;
                RaisePropertyChanged("TotalNum");
                if (isChanged)
                {
                    RaisePropertyChanged("ProcessNum");
                }
            }
        }

        private int resolvedNum;
        public int ResolvedNum
        {
            get { return resolvedNum; }
            set
            {
                bool isChanged = resolvedNum != value;
                resolvedNum = value;
                RaisePropertyChanged("ResolvedNum");
                if (isChanged)
                {
                    RaisePropertyChanged("ProcessNum");
                }

            }
        }

        /// <summary>
        /// Percentage of items resolved. For example, 3 resolved out of 12 total gives 3 × 100 / 12
        /// = 25. A total of 0 returns 0 instead of dividing by zero.
        /// </summary>
        public double ProcessNum
        {
            get
            {
                if (totalNum == 0)
                {
                    return 0;
                }
                return ((double)ResolvedNum) * 100 / TotalNum;
            }
        }

        public JobWrapper(IJobManager jobManager, string systemId, string jobName, int timeInterval, string jobImplKey, Action<bool> jobStopOrStartCallBack = null)
        {
            this.jobManager = jobManager;
            this.jobStopOrStartCallBack = jobStopOrStartCallBack;
            // The lambda captures the constructor arguments, so creation is deferred until the job
            // is first started or stopped.
            this.lazyJob = new Lazy<Job>(() => CreateAndInitializeJob(systemId, jobName, timeInterval, jobImplKey));
        }

        private Job CreateAndInitializeJob(string systemId, string jobName, int timeInterval, string jobImplKey)
        {
            // jobImplKey selects a named job implementation registered with the service locator.
            Job jobImpl = ServiceLocator.Current.GetInstance<Job>(jobImplKey);
            // The cycle starts at creation time and repeats every timeInterval seconds; a value of
            // 30 means every 30 seconds.
            jobImpl.Schedule = new CycleSchedule { StartTime = DateTime.Now, TimePeriod = TimeSpan.FromSeconds(timeInterval), ScheduleType = ScheduleType.Cycle };
            jobImpl.FormSettingSystemId = systemId;
            jobImpl.JobName = jobName;
            jobImpl.Status = JobStatus.Completed;
            // Each scheduled run calls Execute and then reports Completed. The job starts out in
            // the Completed status.
            jobImpl.Callback = () => { jobImpl.Execute(); return JobStatus.Completed; };
            return jobImpl;
        }
    }
}
