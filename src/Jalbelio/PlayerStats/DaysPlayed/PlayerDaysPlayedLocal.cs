/*
 * Counts days played using only player prefs, without a server document. The constructor loads the
 * stored count and the last-day timestamp, subscribes to splash-screen completion and app resume,
 * and publishes itself as the PlayerDaysPlayedBase provider right away. CheckTimePassed compares
 * today's UTC date with the stored day and saves after any change.
 */
using System;
using SQLite4Unity3d;
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;

namespace Jalbelio.PlayerStats.DaysPlayed
{
    public class PlayerDaysPlayedLocal : BelriLin, PlayerDaysPlayedBase
    {
        const string daysPlayedPPKey = "daysPlayedPPKey";
        const string lastLoginDayPPKey = "lastLoginDayPPKey";

        private int daysPlayed;
        private int lastDayPlayedTimeStamp;

        public PlayerDaysPlayedLocal() : base()
        {
            Load();

            EventBus.Instance.AddListener<SplashScreenLoaderChannel.SplashScreenLoaderFinished>(this, AtSplashScreenLoaderFinished);
            EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumed>(this, AtApplicationResumed);

            EventBus.Instance.Publish<StickyChannel.ProviderRequestAsync<PlayerDaysPlayedBase>>(new StickyChannel.ProviderRequestAsync<PlayerDaysPlayedBase>(this));
        }

        public int GetDaysPlayed()
        {
            return daysPlayed;
        }

        #region Helpers

        protected void Save()
        {
            MHPlayerPrefs.SetPref(daysPlayedPPKey, daysPlayed);
            MHPlayerPrefs.SetPref(lastLoginDayPPKey, lastDayPlayedTimeStamp);
        }

        protected void Load()
        {
            daysPlayed              = MHPlayerPrefs.GetPref(daysPlayedPPKey, 0);
            lastDayPlayedTimeStamp  = MHPlayerPrefs.GetPref(lastLoginDayPPKey, 0);
        }
        #endregion

        private void AtSplashScreenLoaderFinished(SplashScreenLoaderChannel.SplashScreenLoaderFinished e)
        {
            CheckTimePassed();
        }

        private void AtApplicationResumed(ApplicationChannel.ApplicationResumed e) {
            // A resume with zero seconds paused is skipped.
            if (e.secondsPaused != 0) {
                CheckTimePassed();
            }
        }

        private void CheckTimePassed() {
            DateTime now = DateTime.UtcNow.Date;

            // A timestamp of zero means no day has been recorded, so the count is set to 1
            // whatever value was loaded.
            if (lastDayPlayedTimeStamp == 0) {
                lastDayPlayedTimeStamp = DateTimeUtil.GetUnixTimestamp(now);
                daysPlayed = 1;
                Save();
            } else {
                DateTime lastDayPlayed = DateTimeUtil.UnixTimeStampToDateTimeUtc(lastDayPlayedTimeStamp);

                // For example, if the stored day is yesterday and the count is 3, the count
                // becomes 4. A gap of several days still adds only 1, and repeated checks on the
                // same day change nothing.
                if (now.Date != lastDayPlayed.Date) {
                    daysPlayed++;
                    lastDayPlayedTimeStamp = DateTimeUtil.GetUnixTimestampDate();
                    Save();
                }
            }
        }

        /**
 * This allows us to change the played days from outside.
 * Please be carful when using
 */
        public void SetDaysPlayed(int newdaysPlayed) {
            if (Debug.isDebugBuild) {
                this.daysPlayed = newdaysPlayed;
                Save();
            }
        }
    }
}
