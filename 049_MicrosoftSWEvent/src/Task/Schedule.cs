using System;

namespace Microsoft.SW.Event.Task
{
    public enum JobStatus
    {
        NotActive,
        Ready,
        Inprogress,
        Success,
        Completed,
        Paused
    }

    public enum ScheduleType
    {
        Onetime,
        Cycle
    }

    public class Schedule
    {
        public ScheduleType ScheduleType { get; set; }
    }

    /// <summary>
    /// Runs once, at the first scan at or after StartTime.
    /// </summary>
    public class OnetimeSchedule : Schedule
    {
        public OnetimeSchedule()
        {
            ScheduleType = ScheduleType.Onetime;
        }

        public DateTime StartTime { get; set; }
    }

    /// <summary>
    /// Runs every TimePeriod, the first time one period after StartTime; LastExecuteTime is the
    /// start of the last run.
    /// </summary>
    public class CycleSchedule : Schedule
    {
        public CycleSchedule()
        {
            ScheduleType = ScheduleType.Cycle;
        }

        public DateTime StartTime { get; set; }

        public TimeSpan TimePeriod { get; set; }

        public DateTime LastExecuteTime { get; set; }
    }
}
