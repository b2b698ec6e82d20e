using Microsoft.Practices.Prism.Logging;

namespace MITEVEX.Interface
{
    /// <summary>
    /// Client log: T names the writing class; LogClear deletes log files older than the given days.
    /// </summary>
    public interface ILogger
    {
        void Log<T>(string message, Category category);

        void LogClear(int days);
    }
}
