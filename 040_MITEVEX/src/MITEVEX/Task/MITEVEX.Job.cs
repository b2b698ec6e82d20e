/*
 * Runs a polling scheduler over the shared job list. Initialize subscribes to job events and
 * starts a repeating timer, and each tick starts a background run for every NotActive job. Each
 * run hands its job to JobExecution, and a one-time job that ends in Success or Failure is then
 * removed. Jobs arrive as JobEvent messages or through AddJob, and both paths go through
 * OnJobAppendEvent, which adds a job only if the list lacks it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.SW.Event.Task;
using MITEVEX.Interface;
using System.ComponentModel.Composition;
using MITEVEX.Task.Configuration;
using System.Timers;
using Microsoft.SW.Event;
using Microsoft.SW.Task.Job;

namespace MITEVEX.Task
{
    [ModuleExport("MITEVEX.Task", typeof(TaskModule), DependsOnModuleNames = new string[] { "CommunicationHandler" })]
    [Export(typeof(IJobManager))]
    public class TaskModule : IModule, IJobManager
    {
        private System.Timers.Timer _timer;
        public void Initialize()
        {
            this.InitializeEvent();
            // The interval is in milliseconds, so the list is checked every 5 seconds, and the
            // timer keeps repeating after each tick.
            _timer = new System.Timers.Timer(Config.ScheduleTimePeriod);
            _timer.Elapsed += timer_Elapsed;
            _timer.Start();
        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // This is a reference to the shared list, not a copy, so the loop sees the list as it
            // stands under the lock.
            List<Microsoft.SW.Event.Task.Job> jobCollection = JobCollection.Jobs;
            // The lock keeps jobs from being added or removed while the loop runs.
            lock (JobCollection.LockObj)
            {
                for (int index = 0; index < jobCollection.Count; index++)
                {
                    Microsoft.SW.Event.Task.Job job = jobCollection[index];
                    // Only NotActive jobs are started, so jobs that are Inprogress, Ready or
                    // Success wait for a later tick, and null entries are skipped.
                    if (job != null && job.Status == JobStatus.NotActive)
                    {
                        // job is declared inside the loop, so each started task runs its own job
                        // rather than the last one in the list.
                        System.Threading.Tasks.Task.Factory.StartNew(() => RunJob(job));
                    }
                }
            }
        }

        private async void RunJob(Microsoft.SW.Event.Task.Job job)
        {
            JobExecution execution = new JobExecution(job);
            ExecutionStatus status = await execution.Run();
            // A NotRun or Inprogress result leaves a one-time job in the list for a later tick,
            // and cyclic jobs are never removed here.
            if (job.Schedule.ScheduleType == ScheduleType.Onetime)
            {
                if (status == ExecutionStatus.Success || status == ExecutionStatus.Failure)
                {
                    lock (JobCollection.LockObj)
                    {
                        JobCollection.Jobs.Remove(job);
                    }
                }
            }

        }
        public void InitializeEvent()
        {
            // The Contains check keeps a repeated Initialize from subscribing the handler a second
            // time.
            if (!EventAggregatorRepository.EventAggregator.GetEvent<JobEvent>().Contains(this.OnJobAppendEvent))
            {
                this.SubscribeLoadModuleEvent();
            }
        }
        private void SubscribeLoadModuleEvent()
        {
            EventAggregatorRepository.EventAggregator.GetEvent<JobEvent>().Subscribe(this.OnJobAppendEvent, true);
        }
        private void UnSubscribeLoadModuleEvent()
        {
            EventAggregatorRepository.EventAggregator.GetEvent<JobEvent>().Unsubscribe(this.OnJobAppendEvent);
        }

        public void OnJobAppendEvent(Microsoft.SW.Event.Task.Job eventData)
        {
            lock (JobCollection.LockObj)
            {
                // A job that the manager already holds is not added again.
                if (!JobCollection.Jobs.Contains(eventData))
                {
                    JobCollection.Jobs.Add(eventData);
                }
            }
        }
        public void ClearAllJobs()
        {
            JobCollection.Jobs.Clear();
        }

        public bool RemoveJob(IJob job)
        {
            // An argument that is not a Job becomes null here, and the result says whether
            // anything was found and removed.
            Microsoft.SW.Event.Task.Job j = job as Microsoft.SW.Event.Task.Job;
            return JobCollection.Jobs.Remove(j);
        }

        public void AddJob(IJob job)
        {
            // Arguments that are not a Job are ignored without error.
            Microsoft.SW.Event.Task.Job j = job as Microsoft.SW.Event.Task.Job;
            if (j == null)
            {
                return;
            }
            OnJobAppendEvent(j);
        }
    }
}
