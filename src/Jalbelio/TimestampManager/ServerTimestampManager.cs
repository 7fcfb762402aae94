/*
 * Derives server time from the local clock and a stored offset. The offset comes from
 * ReceivedServerTimeStamp events, and the connection manager comes from a provider event. The
 * first received timestamp publishes this object as the ITimestampManager provider. Later
 * timestamps publish TimestampOffsetRecalculated when the offset moved by more than two seconds,
 * or when a disconnect or connect-request-finished event came in between. In mixed mode the
 * provider is published at construction, and validity never depends on the connection.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Framework.PersistentConnection;
using UnityEngine;

namespace Jalbelio.TimestampManager
{
    public class ServerTimestampManager : BelriLin, ITimestampManager
    {
        #region Private_Fields
        private PersistentConnectionManager connectionManager;
        private bool alreadySentManagerEvent;
        private int timeOffset;
        private bool useLocalTimeWhenServerUnavailable;
        /// <summary>
        /// Set by both disconnect and connect-finished events, and cleared only when a
        /// recalculation event is published.
        /// </summary>
        private bool disconnectedBetweenCalls;
        #endregion

        #region Public_Methods
        public ServerTimestampManager(bool useLocalTimeWhenServerUnavailable = false)
        {
            this.useLocalTimeWhenServerUnavailable = useLocalTimeWhenServerUnavailable;
            
            if (this.useLocalTimeWhenServerUnavailable)
            {
                // Marking the event as sent here sends the first server timestamp into the
                // recalculation branch, where it is compared against the initial offset of zero.
                alreadySentManagerEvent = true;
                EventBus.Instance.Publish(new ProviderRequestAsync<ITimestampManager>(this));
            }
            
            AddListeners();
        }

        public void CalculateOffset(int serverTimestampUTC)
        {
            var localTime = DateTimeUtil.GetUnixTimestampUtc();
            // Offset is local minus server time: local 1000 and server 990 give 10, so
            // GetServerTimestamp later returns local time minus 10.
            timeOffset = localTime - serverTimestampUTC;
        }

        public bool HasValidTimestamp()
        {
            if (useLocalTimeWhenServerUnavailable)
            {
                return true;
            }
            
            if (connectionManager == null)
            {
                // Until a PersistentConnectionManager arrives through its provider event, server
                // mode reports no valid timestamp.
                return false;
            }

            return connectionManager.GetCurrentStatus() == PersistentConnectionStatus.Connected;
        }

        public int GetServerTimestamp()
        {
            return DateTimeUtil.GetUnixTimestampUtc() - timeOffset;
        }

        public int GetLastKnownServerTimestamp()
        {
            if (connectionManager != null)
            {
                return connectionManager.GetLastKnownServerTime();
            }
            
            // Returns 0 until a connection manager has been received.
            return 0;
        }
        public int GetServerTimestampOffset()
        {
            return timeOffset;
        }
        #endregion

        #region Private_Methods
        private void AddListeners()
        {
            EventBus.Instance.AddListener<ProviderRequestAsync<IPersistentConnectionManager>>(this, ev =>
            {
                // Other IPersistentConnectionManager implementations are ignored, and
                // connectionManager keeps its previous value.
                if (ev.instance is PersistentConnectionManager)
                {
                    connectionManager = (PersistentConnectionManager)ev.instance;
                }
            });

            EventBus.Instance.AddListener<PersistentConnectionChannel.OnDisconnected>(this, ev =>
            {
                disconnectedBetweenCalls = true;
            });

            EventBus.Instance.AddListener<PersistentConnectionChannel.OnConnectRequestFinished>(this, ev =>
            {
                disconnectedBetweenCalls = true;
            });

            EventBus.Instance.AddListener<PersistentConnectionChannel.ReceivedServerTimeStamp>(this, ev =>
            {
                int offsetBeforeCalculate = timeOffset;

                CalculateOffset(ev.serverTimestamp);

                if (!alreadySentManagerEvent)
                {
                    alreadySentManagerEvent = true;
                    EventBus.Instance.Publish(new ProviderRequestAsync<ITimestampManager>(this));
                }
                else
                {
                    // Example: an offset of 10 becoming 13 gives a difference of 3 and triggers
                    // the event; 10 becoming 12 does not, unless a disconnect was flagged.
                    var diffInOffsetTimes = Mathf.Abs(timeOffset - offsetBeforeCalculate);
                    if (diffInOffsetTimes > 2 || disconnectedBetweenCalls)
                    {
                        disconnectedBetweenCalls = false;
                        EventBus.Instance.Publish(new PersistentConnectionChannel.TimestampOffsetRecalculated());
                    }
                }
            });
        }

        #endregion
    }
}
