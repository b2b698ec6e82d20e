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
    /// Only Progress and Message have setters; JobName and Stuatus are get-only with no constructor
    /// to assign them.
    /// </summary>
    public class JobStatusReportEventData
    {
        public string JobName { get;  }
        public string Stuatus { get;   }
        public double Progress { get; set; }
        public string Message { get; set; }
    }
}
