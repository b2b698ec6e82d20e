using System;
using Microsoft.Practices.Prism.PubSubEvents;

namespace MITEVEX.Event
{
    /// <summary>
    /// Payload type for the job status events that are published and subscribed on the event bus.
    /// </summary>
    public class JobStatusReportEvent : PubSubEvent<JobStatusReportEventData>
    {
    }

    /// <summary>
    /// JobName, Stuatus, Progress and Message all have setters so a publisher can assign them.
    /// </summary>
    public class JobStatusReportEventData
    {
        public string JobName { get; set; }
        public string Stuatus { get; set; }
        public double Progress { get; set; }
        public string Message { get; set; }
    }
}
