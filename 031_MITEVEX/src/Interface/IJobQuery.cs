/*
 * Looks up one job by name, or lists jobs by status, type or all.
 */
using System.Collections.Generic;

namespace MITEVEX.Interface
{
    public interface IJobQuery
    {
        IJob GetByName(string name);

        List<IJob> GetByStatus(string status);

        List<IJob> GetByJobType(JobType jobType);

        List<IJob> GetAll();
    }
}
