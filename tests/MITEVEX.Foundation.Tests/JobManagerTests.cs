using System;
using System.Threading;
using Microsoft.SW.Event.Task;
using Microsoft.SW.Task.Job;
using Xunit;

namespace MITEVEX.Foundation.Tests
{
    // The manager scans its jobs every 5 s (040 Config.ScheduleTimePeriod).
    public class JobManagerTests : IClassFixture<TaskModuleFixture>
    {
        private readonly TaskModuleFixture fixture;

        public JobManagerTests(TaskModuleFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void OneTimeJobRunsOnceWhenDueAndIsRemoved()
        {
            var job = new CountingJob(new OnetimeSchedule { StartTime = DateTime.Now });
            job.Resume();
            fixture.JobManager.AddJob(job);

            // 15 s leaves room for up to three 5-second scans.
            Assert.True(CountingJob.WaitFor(() => !JobCollection.Jobs.Contains(job), 15));
            Assert.Equal(1, job.Runs);
        }

        [Fact]
        public void CycleJobRunsOncePerPeriodAgainAndAgain()
        {
            var schedule = new CycleSchedule { StartTime = DateTime.Now, TimePeriod = TimeSpan.FromSeconds(1) };
            var job = new CountingJob(schedule);
            job.Resume();
            fixture.JobManager.AddJob(job);

            Assert.True(CountingJob.WaitFor(() => job.Runs >= 1, 15));
            DateTime firstRun = schedule.LastExecuteTime;
            Assert.True(CountingJob.WaitFor(() => job.Runs >= 2, 15));
            // Runs happen only on a scan, so the gap between two runs exceeds the 1-second period.
            Assert.True(schedule.LastExecuteTime - firstRun > schedule.TimePeriod);
            // Cycle jobs stay registered after running, so the removal has to succeed.
            Assert.True(fixture.JobManager.RemoveJob(job));
        }

        [Fact]
        public void PausedJobDoesNotRun()
        {
            // Starting a minute back makes the job due at once; only the pause can keep it from
            // running.
            var job = new CountingJob(new CycleSchedule { StartTime = DateTime.Now.AddMinutes(-1), TimePeriod = TimeSpan.FromSeconds(1) });
            job.Resume();
            fixture.JobManager.AddJob(job);
            job.Pause();

            // 6 s spans at least one 5-second scan.
            Thread.Sleep(6000);
            Assert.Equal(0, job.Runs);
            Assert.Equal(JobStatus.Paused, job.Status);
            Assert.True(fixture.JobManager.RemoveJob(job));
        }
    }
}
