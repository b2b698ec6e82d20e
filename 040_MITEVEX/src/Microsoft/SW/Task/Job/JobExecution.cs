/*
 * For one job, decides on a background task whether its schedule is due, runs its callback if so,
 * and reports an ExecutionStatus.
 */
using System;
using System.Threading.Tasks;
using Microsoft.SW.Event.Task;

namespace Microsoft.SW.Task.Job
{
    public enum ExecutionStatus
    {
        Success = 0,
        Failure = -1,
        Inprogress = 1,
        NotRun = -2,
    }

    public class JobExecution
    {
        private Event.Task.Job _job;
        public JobExecution(Event.Task.Job job)
        {
            _job = job;
        }
        public System.Threading.Tasks.Task<ExecutionStatus> Run()
        {
            return System.Threading.Tasks.Task<ExecutionStatus>.Factory.StartNew(()=>
                {
                    // A job that is already running is left untouched.
                    if (_job.Status == JobStatus.Inprogress)
                    {
                        return ExecutionStatus.Inprogress;
                    }
                    //处理非循环任务
                    else if ((_job.Status == JobStatus.NotActive && _job.Schedule.ScheduleType == ScheduleType.Onetime))
                    {
                        //检查是否可被运行
                        if ((_job.Schedule as OnetimeSchedule).StartTime <= DateTime.Now)
                        {
                            // The status is set to Inprogress before the callback runs, and the
                            // JobStatus the callback returns then replaces it.
                            _job.Status = JobStatus.Inprogress;
                            _job.Status = _job.Callback();
                            return ExecutionStatus.Success;
                        }
                        else
                        {
                            // NotRun keeps the one-time job in the collection, so it is checked
                            // again on a later tick.
                            return ExecutionStatus.NotRun;
                        }
                    }
                    else
                    {
                        // Success becomes Ready, so a finished cyclic job can be checked again.
                        if (_job.Status == JobStatus.Success)
                        {
                            _job.Status = JobStatus.Ready;
                        }
                        //非运行状态，且类型为循环任务
                        if (_job.Status != JobStatus.Inprogress && _job.Schedule.ScheduleType == ScheduleType.Cycle)
                        {
                            // Example: TimePeriod 10 s, StartTime 12:00:00, LastExecuteTime
                            // 12:00:05. At 12:00:12 the start is 12 s back but the last run only 7
                            // s, so the job is not due; at 12:00:16 both gaps pass 10 s and it
                            // runs.
                            CycleSchedule cs = (_job.Schedule as CycleSchedule);
                            //开始时间已到
                            //指定多长时间运行且从上次运行到现在是否已超过指定时间
                            if (cs.StartTime <= DateTime.Now && (DateTime.Now - cs.StartTime) > cs.TimePeriod && (DateTime.Now - cs.LastExecuteTime) > cs.TimePeriod)
                            {
                                cs.LastExecuteTime = DateTime.Now;
                                _job.Status = JobStatus.Inprogress;
                                _job.Status = _job.Callback();
                                return ExecutionStatus.Success;
                            }
                            else
                            {
                                // A cyclic job that is not yet due goes back to NotActive, so the
                                // timer picks it up again.
                                _job.Status = JobStatus.NotActive;
                            }
                        }
                        // Non-cyclic jobs that reach this line also report Success, so RunJob
                        // removes a one-time job that gets here.
                        return ExecutionStatus.Success;
                    }
                }
                );
        }
    }
}
