/*
 * Implements a type-keyed publish/subscribe bus that holds its senders by ordinary references.
 * Each event type maps to a list of (sender, delegate) pairs with at most one pair per sender;
 * later listeners from the same sender are combined into that pair's delegate. Publishing runs the
 * listeners registered for the event's static type. Events that are StickyChannel instances are
 * then stored in a per-type buffer, which AddListener replays to each new listener of that type.
 * Every publish also records the event's type name and recipient count and copies that history to
 * a Bugsnag tab.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Utils;

namespace Jalbelio.Events
{
    public class EventBusHard : IEventBus
    {
        private readonly Dictionary<Type, List<Pair<object, Delegate>>> _delegates = new Dictionary<Type, List<Pair<object, Delegate>>>();
        /// <summary>
        /// History of recent publishes, as entries like "PurchaseEnd[2]"; created with size 50.
        /// </summary>
        protected Buffer<string> lastPublishedEvents = new Buffer<string>(50);
        private Dictionary<Type, Buffer<object>> stickyEvents = new Dictionary<Type, Buffer<object>>();
        /// <summary>
        /// Non-null by default, so the history goes to Bugsnag unless SetNameForDebug(null) is
        /// called.
        /// </summary>
        string name = "UnknownBus";

        public void AddListener<T>(object sender, EventBus.EventDelegate<T> listener) where T : GameEvent
        {
            List<Pair<object, Delegate>> listeners;
            if (_delegates.TryGetValue(typeof(T), out listeners))
            {
                bool foundSender = false;
                foreach (Pair<object, Delegate> t in listeners)
                {
                    // Senders are matched by reference. A second listener from the same sender
                    // joins the existing invocation list instead of adding a new pair.
                    if (sender == t.First)
                    {
                        t.Second = Delegate.Combine(t.Second, listener);
                        foundSender = true;
                    }
                }

                if (!foundSender)
                {
                    listeners.Add(new Pair<object, Delegate>(sender, listener));
                }

                _delegates[typeof(T)] = listeners;
            }
            else
            {
                _delegates[typeof(T)] = new List<Pair<object, Delegate>>();
                _delegates[typeof(T)].Add(new Pair<object, Delegate>(sender, listener));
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
            List<Pair<object, Delegate>> listeners;
            if (_delegates.TryGetValue(typeof(T), out listeners))
            {
                // Removes the sender's whole pair, including every delegate combined into it; the
                // listener argument is not compared. A type left with no pairs is dropped from the
                // dictionary.
                foreach (var t in listeners)
                {
                    if (t.First == sender)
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
                    if (h.First == sender)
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
            List<Pair<object, Delegate>> listeners;
            if (_delegates.TryGetValue(typeof(T), out listeners))
            {
                foreach (var t in listeners)
                {
                    if (t.First == sender)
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

        public int PublishWithFeedback<T>(T e) where T : GameEvent
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            List<Pair<object, Delegate>> listeners;
            int number = 0;
            if (_delegates.TryGetValue(typeof(T), out listeners))
            {
                // Iterates over a copy, so listeners may add or remove subscriptions while they
                // are being called.
                foreach (Pair<object, Delegate> t in new List<Pair<object, Delegate>>(listeners))
                {
                    // Delegate.Combine keeps the EventDelegate<T> type, so a pair's whole chain
                    // runs in this one call.
                    var d = t.Second as EventBus.EventDelegate<T>;
                    if (d != null)
                    {
                        try
                        {
                            // The count is per sender, not per delegate. If one delegate in a
                            // combined chain throws, the rest of that chain is skipped and the
                            // pair is not counted. The exception is logged and dispatch continues
                            // with the next pair.
                            d(e);
                            number++;
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception(ex);
                        }
                    }
                }
            }

            Type type = typeof(T);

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
                lastPublishedEvents.Add(e.GetType().Name + "[" + number + "]");
            }
            catch (Exception)
            {}

            if (name != null)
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
            List<Pair<object, Delegate>> listeners;

            if (_delegates.TryGetValue(typeof(T), out listeners))
            {
                int totalNumberOfListeners = 0;

                foreach (var d in listeners)
                {
                    // Counts individual delegates. For example, two senders, one of them with two
                    // combined listeners, give 3, while PublishWithFeedback would return at most
                    // 2.
                    totalNumberOfListeners += d.Second.GetInvocationList().GetLength(0);
                }

                return totalNumberOfListeners;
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
