using System.Collections.Generic;
using System.Threading;
using Microsoft.SW.Event;
using Microsoft.SW.Event.Task;
using Xunit;

namespace MITEVEX.Foundation.Tests
{
    public class EventAggregatorTests
    {
        private class Listener
        {
            public readonly List<Job> Received = new List<Job>();

            public void OnJob(Job job)
            {
                Received.Add(job);
            }
        }

        [Fact]
        public void ContainsAndUnsubscribeFollowTheSubscriberAcrossGetEventCalls()
        {
            var listener = new Listener();
            var job = new CountingJob(new OnetimeSchedule());
            EventAggregatorRepository.EventAggregator.GetEvent<JobEvent>().Subscribe(listener.OnJob, true);

            Assert.True(EventAggregatorRepository.EventAggregator.GetEvent<JobEvent>().Contains(listener.OnJob));
            EventAggregatorRepository.EventAggregator.GetEvent<JobEvent>().Publish(job);
            EventAggregatorRepository.EventAggregator.GetEvent<JobEvent>().Unsubscribe(listener.OnJob);
            EventAggregatorRepository.EventAggregator.GetEvent<JobEvent>().Publish(job);

            Assert.False(EventAggregatorRepository.EventAggregator.GetEvent<JobEvent>().Contains(listener.OnJob));
            Assert.Equal(new[] { job }, listener.Received);
        }

        [Fact]
        public void WeakSubscriberIsDroppedWhenCollectedStrongOneIsKept()
        {
            var jobEvent = new JobEvent();
            var received = new List<string>();
            var thread = new Thread(() =>
            {
                jobEvent.Subscribe(j => received.Add("strong " + received.Count), true);
                var weak = new WeakTarget(received);
                jobEvent.Subscribe(weak.OnJob, false);
                jobEvent.Subscribe(new WeakTarget(received).OnJob, true);
            });
            thread.Start();
            thread.Join();
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();

            jobEvent.Publish(null);

            Assert.Equal(new[] { "strong 0", "kept" }, received);
        }

        private class WeakTarget
        {
            private readonly List<string> received;

            public WeakTarget(List<string> received)
            {
                this.received = received;
            }

            public void OnJob(Job job)
            {
                received.Add("kept");
            }
        }
    }
}
