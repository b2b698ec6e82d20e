using Microsoft.Practices.Prism.PubSubEvents;

namespace Microsoft.SW.Event.CommunicationServices
{
    /// <summary>
    /// The server session has timed out; IsStopJob tells listeners to stop their jobs.
    /// </summary>
    public class UserCookieTimeoutEvent : PubSubEvent<UserCookieTimeoutData>
    {
    }

    public class UserCookieTimeoutData
    {
        public bool IsStopJob { get; set; }

        public string TipMsg { get; set; }
    }
}
