/*
 * Declares operations to add one job, remove one, or clear all.
 */
namespace MITEVEX.Interface
{
    public interface IJobManager
    {
        void ClearAllJobs();

        bool RemoveJob(IJob job);

        void AddJob(IJob job);
    }
}
