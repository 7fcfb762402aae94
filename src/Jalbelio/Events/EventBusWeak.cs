/*
 * Implements a type-keyed publish/subscribe bus that stores each sender only through a
 * WeakReference. Senders are compared through the reference's Target, and listeners from one
 * sender are combined into a single delegate per event type. Events that are StickyChannel
 * instances are buffered per type and replayed to each new listener of that type. Publishing
 * returns how many sender pairs ran without throwing. It also records the event in a history that
 * is sent to Bugsnag once a non-empty debug name has been set.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Utils;

namespace Jalbelio.Events
{
    public class EventBusWeak : IEventBus
    {
        /// <summary>
        /// Starts null, so nothing is sent to Bugsnag until SetNameForDebug sets a non-empty name.
        /// </summary>
        string name;

        private static WeakReference AllocWeak(object obj)
        {
            // With resurrection tracking, Target stays available until the sender is reclaimed
            // after finalization, rather than being cleared when finalization is queued.
            return new WeakReference(obj, true); // track resurrected objects
        }

        private readonly Dictionary<Type, List<Pair<WeakReference, Delegate>>> _delegates = new Dictionary<Type, List<Pair<WeakReference, Delegate>>>();
        /// <summary>
        /// Recent publishes, as entries like "LogEvent[1]"; created with size 50.
        /// </summary>
        protected Buffer<string> lastPublishedEvents = new Buffer<string>(50);
        private Dictionary<Type, Buffer<object>> stickyEvents = new Dictionary<Type, Buffer<object>>();

        public void AddListener<T>(object sender, EventBus.EventDelegate<T> listener) where T : GameEvent
        {
            List<Pair<WeakReference, Delegate>> listeners;

            if (_delegates.TryGetValue(typeof(T), out listeners))
            {
                bool foundSender = false;
                foreach (var t in listeners)
                {
                    // Matching compares the weak reference's Target by reference. Once a sender
                    // has been collected, Target is null and no longer equals it.
                    if (sender == t.First.Target)
                    {
                        t.Second = Delegate.Combine(t.Second, listener);
                        foundSender = true;
                    }
                }

                if (!foundSender)
                {
                    // Only the sender is held weakly; the listener delegate is stored in the pair
                    // as it is.
                    listeners.Add(new Pair<WeakReference, Delegate>(AllocWeak(sender), listener));
                }

                _delegates[typeof(T)] = listeners;
            }
            else
            {
                _delegates[typeof(T)] = new List<Pair<WeakReference, Delegate>>();
                _delegates[typeof(T)].Add(new Pair<WeakReference, Delegate>(AllocWeak(sender), listener));
            }

            Buffer<object> stickyEventsOfType;

            // Stored sticky events are replayed, in buffer order, only to the listener just added,
            // after it has been registered.
            if (stickyEvents.TryGetValue(typeof(T), out stickyEventsOfType))
            {
                foreach (var e in stickyEventsOfType)
                {
                    listener((T)e);
                }
            }
        }

        public void RemoveListener<T>(object sender, EventBus.EventDelegate<T> listener) where T : GameEvent
        {
            List<Pair<WeakReference, Delegate>> listeners;
            if (_delegates.TryGetValue(typeof(T), out listeners))
            {
                foreach (var t in listeners)
                {
                    // Removes the sender's whole pair, with every delegate combined into it; the
                    // listener argument is not compared. A type left with no pairs is dropped from
                    // the dictionary.
                    if (t.First.Target == sender)
                    {
                        listeners.Remove(t);
                        break;
                    }
                }

                if (listeners.Count > 0)
                {
                    _delegates[typeof(T)] = listeners;
                }
                else
                {
                    _delegates.Remove(typeof(T));
                }
            }
        }

        public void RemoveAllListeners(object sender)
        {
            foreach (var t in _delegates)
            {
                foreach (var h in t.Value)
                {
                    // At most one pair per type can match, so the loop stops at the first match.
                    // The break also leaves the foreach before the modified list is enumerated
                    // again. Emptied lists stay in the dictionary.
                    if (h.First.Target == sender)
                    {
                        t.Value.Remove(h);
                        break;
                    }
                }
            }
        }
        public void RemoveStickyEvents(Type type)
        {
            stickyEvents.Remove(type);
        }

        public void RemoveAllListeners<T>(object sender) where T : GameEvent
        {
            List<Pair<WeakReference, Delegate>> listeners;
            if (_delegates.TryGetValue(typeof(T), out listeners))
            {
                foreach (var t in listeners)
                {
                    if (t.First.Target == sender)
                    {
                        listeners.Remove(t);
                        break;
                    }
                }

                // Unlike RemoveListener, an emptied list is kept under its type.
                _delegates[typeof(T)] = listeners;
            }
        }
        public void ClearAllEventListeners()
        {
            stickyEvents.Clear();
            _delegates.Clear();
        }

        // return number of recipients
        public int PublishWithFeedback<T>(T e) where T : GameEvent
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            List<Pair<WeakReference, Delegate>> listeners;
            int number = 0;
            if (_delegates.TryGetValue(typeof(T), out listeners))
            {
                // Iterates over a copy, so listeners may add or remove subscriptions while they
                // are being called.
                foreach (var t in new List<Pair<WeakReference, Delegate>>(listeners))
                {
                    // Dispatch uses only the stored delegate; the weak reference to the sender
                    // plays no part here.
                    var d = t.Second as EventBus.EventDelegate<T>;

                    if (d != null)
                    {
                        try
                        {
                            // The count is per sender pair, not per delegate. If one delegate in a
                            // combined chain throws, the rest of that chain is skipped and the
                            // pair is not counted. The exception is logged and dispatch continues
                            // with the next pair.
                            d(e);
                            number++;
                        }
                        catch (Exception exc)
                        {
                            Logger.Exception(exc);
                        }
                    }
                }
            }

            Type type = typeof(T);

            if (e == null)
            {
                UnityEngine.Debug.LogError("Event has become null after consumers " + type);
                return number;
            }
            // Sticky storage happens after dispatch, so current listeners get the event only once.
            // The buffer is keyed by the static type and sized from the first sticky event of that
            // type.
            if (e is StickyChannel)
            {
                Buffer<object> listenersForType;
                StickyChannel sc = e as StickyChannel;

                if (!stickyEvents.TryGetValue(typeof(T), out listenersForType))
                {
                    stickyEvents[type] = new Buffer<object>((int)sc.GetStickyBufferLength());
                }

                stickyEvents[type].Add(e);
            }

            try
            {
                // Records the runtime type name with the recipient count, e.g. "LogEvent[1]"; any
                // failure here is ignored, so publishing still returns normally.
                lastPublishedEvents.Add(e.GetType().Name + "[" + number + "]");
            }
            catch (Exception)
            {}

            if (!string.IsNullOrEmpty(name))
            {
                try
                {
                    Bugsnag.AddToTab("events", "last_events_" + name, lastPublishedEvents.GetAllAsString());
                }
                catch (Exception)
                {}
            }

            return number;
        }

        public void Publish<T>(T e) where T : GameEvent
        {
            PublishWithFeedback(e);
        }

        void PublishWithoutDebug<T>(T e) where T : GameEvent
        {
            PublishWithFeedback(e);
        }

        public int GetNumberOfListeners<T>() where T : GameEvent
        {
            List<Pair<WeakReference, Delegate>> listeners;

            if (_delegates.TryGetValue(typeof(T), out listeners))
            {
                int totalNumber = 0;

                foreach (var d in listeners)
                {
                    // Counts individual delegates. For example, two senders, one of them with two
                    // combined listeners, give 3, while PublishWithFeedback would return at most
                    // 2.
                    totalNumber += d.Second.GetInvocationList().GetLength(0);
                }

                return totalNumber;
            }
            else
            {
                return 0;
            }
        }

        public void SetNameForDebug(string newName)
        {
            name = newName;
        }

        public string GetNameForDebug()
        {
            return name;
        }
    }
}
