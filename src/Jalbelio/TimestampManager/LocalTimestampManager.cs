/*
 * Supplies time from the device clock alone: it always reports a valid timestamp, returns the
 * current UTC Unix time as both current and last-known server time, and gives an offset of zero.
 * The constructor publishes the new object as the ITimestampManager provider.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using UnityEngine;

namespace Jalbelio.TimestampManager
{
    public class LocalTimestampManager : BelriLin, ITimestampManager
    {
        #region Public_Methods

        public LocalTimestampManager()
        {
            EventBus.Instance.Publish(new ProviderRequestAsync<ITimestampManager>(this));
        }

        public bool HasValidTimestamp()
        {
            return true;
        }

        public int GetServerTimestamp()
        {
            return DateTimeUtil.GetUnixTimestampUtc();
        }

        public int GetLastKnownServerTimestamp()
        {
            return DateTimeUtil.GetUnixTimestampUtc();
        }

        public int GetServerTimestampOffset()
        {
            return 0;
        }
        #endregion
    }
}
