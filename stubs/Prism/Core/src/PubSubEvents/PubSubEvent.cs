// Stand-in for Prism 5 Microsoft.Practices.Prism.PubSubEvents.PubSubEvent<TPayload>.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Microsoft.Practices.Prism.PubSubEvents
{
    /// <summary>
    /// Publishes a payload to its subscribers on the publisher's thread. A subscriber kept by weak
    /// reference (the default) is dropped once its target object has been collected.
    /// </summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<Subscription> subscriptions = new List<Subscription>();

        public void Subscribe(Action<TPayload> action)
        {
            Subscribe(action, false);
        }

        public void Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
        {
            if (action == null) throw new ArgumentNullException("action");
            var subscription = new Subscription(action, keepSubscriberReferenceAlive);
            lock (subscriptions) subscriptions.Add(subscription);
        }

        public void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (subscriptions)
            {
                var found = subscriptions.FirstOrDefault(s => s.Matches(subscriber));
                if (found != null) subscriptions.Remove(found);
            }
        }

        public bool Contains(Action<TPayload> subscriber)
        {
            lock (subscriptions) return subscriptions.Any(s => s.Matches(subscriber));
        }

        public void Publish(TPayload payload)
        {
            var actions = new List<Action<TPayload>>();
            lock (subscriptions)
            {
                for (int i = subscriptions.Count - 1; i >= 0; i--)
                {
                    var action = subscriptions[i].GetAction();
                    if (action == null) subscriptions.RemoveAt(i);
                    else actions.Insert(0, action);
                }
            }
            foreach (var action in actions) action(payload);
        }

        private sealed class Subscription
        {
            private readonly Action<TPayload> strongAction;
            private readonly WeakReference weakTarget;
            private readonly MethodInfo method;

            public Subscription(Action<TPayload> action, bool keepAlive)
            {
                method = action.Method;
                if (keepAlive || action.Target == null) strongAction = action;
                else weakTarget = new WeakReference(action.Target);
            }

            /// <summary>The live action, or null once a weakly held target is gone.</summary>
            public Action<TPayload> GetAction()
            {
                if (strongAction != null) return strongAction;
                object target = weakTarget.Target;
                if (target == null) return null;
                return (Action<TPayload>)Delegate.CreateDelegate(typeof(Action<TPayload>), target, method);
            }

            public bool Matches(Action<TPayload> subscriber)
            {
                if (subscriber == null || method != subscriber.Method) return false;
                object target = strongAction != null ? strongAction.Target : weakTarget.Target;
                return ReferenceEquals(target, subscriber.Target) && (strongAction != null || target != null);
            }
        }
    }
}
