/*
 * Counts the distinct UTC calendar days on which the player logged in. The count is kept in the
 * CIL document's custom_data "days_played" field, and the last known login day is mirrored in both
 * custom data and player prefs. The constructor loads the stored day, subscribes to document
 * updates and device-flag resets, and waits for the CILManager provider. When that provider
 * arrives, it checks the current document and only then publishes itself as the
 * PlayerDaysPlayedBase provider. CheckCILDocument compares the document's last login day with the
 * stored one, increments the count on a new day, and announces the change through
 * CustomDataUpdated and DaysPlayedIncreased.
 */
using System;

using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.CIL;

namespace Jalbelio.PlayerStats.DaysPlayed
{
    public class PlayerDaysPlayedCIL : BelriLin, PlayerDaysPlayedBase
    {
        const string lastKnownLoginDatePPKey = "daysPlayed_lastKnownLoginDatePPKey";
        public static bool useLocalTimeInsteadOfServerTime = false;
        public const string debugUserLocalTimePPKey = "debug_daysPlayed_UseLocalTimePPKey";

        private CILManager cilManager;
        private DateTime lastKnownLoginDate;
        public PlayerDaysPlayedCIL()
        {
            // cilManager is still null at this point, so the timestamp comes from player prefs.
            int lastKnownLoginTimestamp = GetLastKnownLoginTimestamp();
            // Zero means nothing is stored. lastKnownLoginDate then keeps default(DateTime), which
            // CheckCILDocument treats as unknown.
            if (lastKnownLoginTimestamp != 0)
            {
                lastKnownLoginDate = DateTimeUtil.UnixTimeStampToDateTimeUtc(lastKnownLoginTimestamp).Date;
            }

            CheckDebugOption();

            EventBus.Instance.AddListener<CilEventChannel.DocumentUpdate>(this, AtCILDocumentUpdate);
            EventBus.Instance.AddListener<CilEventChannel.ResetDeviceFlags>(this, AtResetDeviceFlags);

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CILManager>>(this, (e) =>
            {
                cilManager = e.instance;

                CheckCILDocument(cilManager.currentDocument);

                // This is published only after the first document check. As a result, consumers
                // receive this provider after any days_played update has already been published.
                EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<PlayerDaysPlayedBase>(this));
            });
        }

        private int GetLastKnownLoginTimestamp()
        {
            // A value in document custom data takes priority over player prefs. Each level is
            // null-checked before it is indexed.
            if (cilManager != null && cilManager.currentDocument != null && cilManager.currentDocument.projectFields["custom_data"] != null && cilManager.currentDocument.projectFields["custom_data"][lastKnownLoginDatePPKey] != null)
            {
                return cilManager.currentDocument.projectFields["custom_data"][lastKnownLoginDatePPKey].AsInt;
            }
            else
            {
                return MHPlayerPrefs.GetPref(lastKnownLoginDatePPKey, 0);
            }
        }
        private void SetLastKnownLoginDate(DateTime newDate)
        {
            lastKnownLoginDate = newDate.Date;

            // Callers pass values from .Date, so the stored timestamp is UTC midnight of the login
            // day.
            EventBus.Instance.Publish(new CilEventChannel.CustomDataUpdated(lastKnownLoginDatePPKey, DateTimeUtil.GetUnixTimestampUtc(newDate).ToString(), false));
            MHPlayerPrefs.SetPref(lastKnownLoginDatePPKey, DateTimeUtil.GetUnixTimestampUtc(newDate));
        }

        public int GetDaysPlayed()
        {
            if (cilManager != null && cilManager.currentDocument != null && cilManager.currentDocument.projectFields["custom_data"] != null && cilManager.currentDocument.projectFields["custom_data"]["days_played"] != null) {
                return cilManager.currentDocument.projectFields["custom_data"]["days_played"].AsInt;
            }
            else {
                return 0;
            }
        }

        private void AtCILDocumentUpdate(CilEventChannel.DocumentUpdate e)
        {
            // Updates are ignored unless they come from the server and their manager is active.
            if (!e.updateFromServer || !e.cilManager.isActive)
            {
                return;
            }
            cilManager = e.cilManager;
            CheckCILDocument(e.cilDocument);
        }

        private void AtResetDeviceFlags(CilEventChannel.ResetDeviceFlags e)
        {
            // Adopts the reset document's stored login day and re-syncs player prefs. Without that
            // key, the current date is kept.
            if (e.newCilDocument.projectCustomDataFields != null && e.newCilDocument.projectCustomDataFields[lastKnownLoginDatePPKey] != null)
            {
                lastKnownLoginDate = DateTimeUtil.UnixTimeStampToDateTimeUtc(e.newCilDocument.projectCustomDataFields[lastKnownLoginDatePPKey].AsInt).Date;

                MHPlayerPrefs.SetPref(lastKnownLoginDatePPKey, DateTimeUtil.GetUnixTimestampUtc(lastKnownLoginDate));
            }
            else
            {
                //do nothing
            }
        }

        private void CheckCILDocument(CILDocument cilDocument)
        {
            if (cilDocument == null || !cilDocument.success)
            {
                return;
            }
            int lastKnownLoginTimestamp = GetLastKnownLoginTimestamp();
            if (lastKnownLoginTimestamp != 0)
            {
                lastKnownLoginDate = DateTimeUtil.UnixTimeStampToDateTimeUtc(lastKnownLoginTimestamp).Date;
            }

            int daysPlayed = GetDaysPlayed();
            int oldDaysPlayed = daysPlayed;

            int lastLoginTimestamp = cilDocument.GetLastLoginDate();
            DateTime lastLoginDate = DateTimeUtil.UnixTimeStampToDateTimeUtc(lastLoginTimestamp).Date;

            CheckDebugOption();
            // In debug builds with the pref set, today's UTC date replaces the server login day,
            // so each new device day counts.
            if (useLocalTimeInsteadOfServerTime && Debug.isDebugBuild) {
                lastLoginDate = DateTime.UtcNow.Date;
            }

            // This is the first-run case. The count becomes at least 1, a nonzero count is kept as
            // it is, and the login day is recorded. Otherwise, for example, if the stored day is
            // yesterday, the document day is today and the count is 4, the count becomes 5. On the
            // same day, nothing changes.
            if (lastLoginTimestamp == 0 || lastKnownLoginDate == default(DateTime))
            {
                if (daysPlayed == 0) daysPlayed++;
                SetLastKnownLoginDate(lastLoginDate);
            }
            else if (lastKnownLoginDate != lastLoginDate) {
                daysPlayed++;
                SetLastKnownLoginDate(lastLoginDate);
            }

            // Both events fire when the count grew, and also whenever the document lacks a login
            // timestamp, even if the count is unchanged. For example, DaysPlayedIncreased(5, 4).
            if (daysPlayed > oldDaysPlayed || lastLoginTimestamp == 0)
            {
                EventBus.Instance.Publish(new CilEventChannel.CustomDataUpdated("days_played", daysPlayed.ToString(), false));
                EventBus.Instance.Publish(new PlayerPropertiesChannel.DaysPlayedIncreased(daysPlayed, oldDaysPlayed));
            }
        }

        private void CheckDebugOption()
        {
            if (Debug.isDebugBuild)
            {
                // The static flag is reloaded from prefs on each check. Release builds force it to
                // false.
                useLocalTimeInsteadOfServerTime = MHPlayerPrefs.GetPref(debugUserLocalTimePPKey, false);
            }
            else {
                useLocalTimeInsteadOfServerTime = false;
            }
        }

        /**
* This allows us to change the played days from outside.
* Please be carful when using
*/
        public void SetDaysPlayed(int newdaysPlayed)
        {
            if (Debug.isDebugBuild) {
                EventBus.Instance.Publish(new CilEventChannel.CustomDataUpdated("days_played", newdaysPlayed.ToString(), false));
            }
        }
    }
}
