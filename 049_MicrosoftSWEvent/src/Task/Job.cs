using System;
using MITEVEX.Interface;

namespace Microsoft.SW.Event.Task
{
    /// <summary>
    /// Base of the jobs the job manager runs: the manager starts a job whose Status is NotActive
    /// and calls Callback when the Schedule is due; Execute runs the job's work (ToExecute).
    /// </summary>
    public abstract class Job : IJob
    {
        private volatile JobStatus _status;

        public string JobName { get; set; }

        public string FormSettingSystemId { get; set; }

        public Schedule Schedule { get; set; }

        public Func<JobStatus> Callback { get; set; }

        /// <summary>
        /// Set by Pause, cleared by Resume; a running ToExecute checks it to stop early.
        /// </summary>
        public bool IsStop { get; private set; }

        /// <summary>
        /// A cycle job that is not paused becomes NotActive again when a run ends (Success or
        /// Completed), so the manager starts it once more in the next period.
        /// </summary>
        public JobStatus Status
        {
            get { return _status; }
            set
            {
                if ((value == JobStatus.Success || value == JobStatus.Completed) && !IsStop
                    && Schedule != null && Schedule.ScheduleType == ScheduleType.Cycle)
                {
                    value = JobStatus.NotActive;
                }
                _status = value;
            }
        }

        protected abstract void ToExecute();

        public void Execute()
        {
            ToExecute();
        }

        /// <summary>
        /// The job is not started again until Resume; a run in progress is told through IsStop.
        /// </summary>
        public void Pause()
        {
            IsStop = true;
            if (Status != JobStatus.Inprogress)
            {
                Status = JobStatus.Paused;
            }
        }

        public void Resume()
        {
            IsStop = false;
            if (Status != JobStatus.Inprogress)
            {
                Status = JobStatus.NotActive;
            }
        }

        #region IJob

        string IJob.Name
        {
            get { return JobName; }
        }

        string IJob.Description
        {
            get { return FormSettingSystemId; }
        }

        JobType IJob.JobType
        {
            get { return JobType.Schedule; }
        }

        /// <summary>
        /// Seconds between runs of a cycle job, 0 for a one-time job.
        /// </summary>
        int IJob.Frequency
        {
            get
            {
                CycleSchedule cs = Schedule as CycleSchedule;
                return cs == null ? 0 : (int)cs.TimePeriod.TotalSeconds;
            }
        }

        string IJob.Status
        {
            get { return Status.ToString(); }
        }

        System.Threading.Tasks.Task IJob.Execute()
        {
            Execute();
            return System.Threading.Tasks.Task.CompletedTask;
        }

        System.Threading.Tasks.Task IJob.Shutdown()
        {
            Pause();
            return System.Threading.Tasks.Task.CompletedTask;
        }

        System.Threading.Tasks.Task IJob.Pause()
        {
            Pause();
            return System.Threading.Tasks.Task.CompletedTask;
        }

        System.Threading.Tasks.Task IJob.Resume()
        {
            Resume();
            return System.Threading.Tasks.Task.CompletedTask;
        }

        #endregion
    }
}
