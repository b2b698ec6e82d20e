/*
 * Holds the process-wide job list and the lock object that callers take before changing or walking
 * it.
 */
using System.Collections.Generic;
using Microsoft.SW.Event.Task;

namespace Microsoft.SW.Task.Job
{
    public class JobCollection
    {
        public static object LockObj = new object();
        private static List<Event.Task.Job> _jobCollection = null;
        public static List<Event.Task.Job> Jobs
        {
            get
            {
                // The list is created on first read, and later reads return that same instance.
                if (_jobCollection == null)
                {
                    _jobCollection = new List<Event.Task.Job>();
                }
                return _jobCollection;
            }
        }
    }
}
