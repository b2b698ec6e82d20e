using Microsoft.Practices.Prism.PubSubEvents;

namespace Microsoft.SW.Event.StatusBar
{
    /// <summary>
    /// Text for the status bar.
    /// </summary>
    public class StatusContentEvent : PubSubEvent<StatusContentEventData>
    {
    }

    public class StatusContentEventData
    {
        public string ModuleName { get; set; }

        public string Content { get; set; }
    }

    /// <summary>
    /// Value for the status bar's progress bar.
    /// </summary>
    public class StatusProgressEvent : PubSubEvent<StatusProgressEventData>
    {
    }

    public class StatusProgressEventData
    {
        public int Progress { get; set; }
    }

    /// <summary>
    /// Shows or hides the status bar's progress bar.
    /// </summary>
    public class StatusShowProgressEvent : PubSubEvent<StatusShowProgressEventData>
    {
    }

    public class StatusShowProgressEventData
    {
        public bool ShouldShowProgressBar { get; set; }
    }
}
