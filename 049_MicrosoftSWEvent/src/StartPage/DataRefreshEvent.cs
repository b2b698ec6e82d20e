using Microsoft.Practices.Prism.PubSubEvents;

namespace Microsoft.SW.Event.StartPage
{
    /// <summary>
    /// Tells the start page to rebuild its plug-in and favourite lists.
    /// </summary>
    public class DataRefreshEvent : PubSubEvent<DataRefreshData>
    {
    }

    public class DataRefreshData
    {
    }
}
