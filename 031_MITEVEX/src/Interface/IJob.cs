/*
 * Defines a job contract: descriptive properties plus asynchronous Execute, Shutdown, Pause and
 * Resume operations returning tasks.
 */
using System.Threading.Tasks;

namespace MITEVEX.Interface
{
    public interface IJob
    {
        string Name { get; }

        string Description { get; }

        JobType JobType { get; }

        int Frequency { get; }

        string Status { get; }


        Task Execute();

        Task Shutdown();

        Task Pause();

        Task Resume();
    }
}
