using Microsoft.Practices.Prism.PubSubEvents;

namespace Microsoft.SW.Event
{
    /// <summary>
    /// The one event aggregator of the process, shared by modules, views and jobs.
    /// </summary>
    public static class EventAggregatorRepository
    {
        private static readonly IEventAggregator _eventAggregator = new Microsoft.Practices.Prism.PubSubEvents.EventAggregator();

        public static IEventAggregator EventAggregator
        {
            get { return _eventAggregator; }
        }
    }
}
