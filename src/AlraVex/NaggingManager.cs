/*
 * Decides at startup whether the update nag screen should appear. It compares the running app
 * version with a version saved in player prefs, and with the latest version read from a remote
 * JSON file. The local check runs first. The remote callback can then overwrite its flag, and it
 * saves the remote version for the next launch. Player prefs also hold the nag view count and the
 * number of sessions for which closing is allowed.
 */
using UnityEngine;
using System;
using Jalbelio.Base;
using Jalbelio.Events;

namespace AlraVex
{
    public class NaggingManager : BelriLin
    {

        NaggingJsonHelper helper;
        private string lastSavedAppVersion = "lastSavedAppVersion";
        private string naggingKey = "naggingScreenCount";
        private string naggingSessionsKey = "naggingSessionsAvailable";
        int defaultNaggingSessionsCount = 10;

        public NaggingManager()
        {
            // Empty on first run; new Version throws on an empty string, so last stays null and
            // the local check resets the view count.
            string lastVersionString = MHPlayerPrefs.GetPref(lastSavedAppVersion, string.Empty);

            Version current = null;
            try
            {
                current = new Version(ConfigManager.ConfigVersion.GetFullVersion());
            }
            catch (Exception e)
            {
                this.Log("Except on current :" + e);
            }

            Version last = null;
            try
            {
                last = new Version(lastVersionString);
            }
            catch (Exception e)
            {
                this.Log("Exception on last :" + e);
            }

            CheckLocalVersion(lastVersionString, last, current);
            CheckRemoteVersion(current);
            EventBus.Instance.Publish<StickyChannel.ProviderRequestAsync<NaggingManager>>(new StickyChannel.ProviderRequestAsync<NaggingManager>(this));
        }

        /// <summary>
        /// Set by the local check in the constructor and possibly replaced later by the remote
        /// callback, so its value depends on when it is read.
        /// </summary>
        public bool shouldShowNaggingScreen { get; private set; }

        public bool shouldShowNaggingScreenCloseButtton
        {
            get {
                int naggingScreenCountView = MHPlayerPrefs.GetPref(naggingKey, 0);
                int naggingSessions = MHPlayerPrefs.GetPref(naggingSessionsKey, defaultNaggingSessionsCount);
                // The modal increments the count before reading this, so with sessionsAvailable 3
                // the close button shows on views 1 to 3 and not from the fourth view on.
                if (naggingScreenCountView <= naggingSessions) {
                    return true;
                } else {
                    return false;
                }
            }
        }

        void CheckLocalVersion(string lastVersionString, Version last, Version current)
        {
            // The saved string is the remote latest version from the previous launch, so with
            // saved 1.3 and current 1.2 the nag shows without waiting for the network.
            if (last != null && current != null && lastVersionString.Length > 0 && last > current)
            {
                //local app downgraded. show nag screen and close on next start
                shouldShowNaggingScreen = true;
            }
            else
            {
                // Any other case, including a missing or unparsable version, starts the view count
                // over.
                MHPlayerPrefs.SetPref(naggingKey, 0);
                shouldShowNaggingScreen = false;
            }
        }


        void CheckRemoteVersion(Version current)
        {
            helper = new NaggingJsonHelper();
            helper.CallCDNServer((structJson) =>
                {
                    Version naggingJsonVersion = null;
                    try
                    {
                        naggingJsonVersion = new Version(structJson.LatestAppVersion);
                    }
                    catch (Exception e)
                    {
                        this.Log("exception on last : " + e);
                    }

                    if (naggingJsonVersion != null && current != null && naggingJsonVersion > current)
                    {
                        // Stored only when an update is needed; otherwise the previously saved
                        // allowance, or the default of 10, stays in effect.
                        MHPlayerPrefs.SetPref(naggingSessionsKey, structJson.SessionCountAvailable);
                        //remote app version higher. show nag screen and stop game until user updates
                        shouldShowNaggingScreen = true;
                    }
                    else
                    {
                        shouldShowNaggingScreen = false;
                    }

                    // Saved whatever the comparison result, and read by the local check on the
                    // next start.
                    MHPlayerPrefs.SetPref(lastSavedAppVersion, structJson.LatestAppVersion);

                });
        }

        public void IncreaseNaggingScreenViewCount()
        {
            int naggingScreenView = MHPlayerPrefs.GetPref(naggingKey, 0);
            naggingScreenView = naggingScreenView + 1;
            MHPlayerPrefs.SetPref(naggingKey, naggingScreenView);
        }
    }
}
