/*
 * Distinguishes two job kinds, Schedule and Trigger, exposed by IJob.JobType.
 */
namespace MITEVEX.Interface
{
    public enum JobType
    {
        Schedule,

        Trigger,
    }
}
