using Microsoft.Practices.Prism.PubSubEvents;

namespace Microsoft.SW.Event.Task
{
    /// <summary>
    /// Hands a job to the job manager.
    /// </summary>
    public class JobEvent : PubSubEvent<Job>
    {
    }
}
