/*
 * Stores the dashboard events JSON in MHPlayerPrefs under a caller-given key. Save and read log
 * and swallow exceptions, and an absent, empty or failed read returns an empty string. Clearing
 * writes an empty string rather than removing the key.
 */
using AlraVex;
using UnityEngine;

namespace Jalbelio.DashboardEvents
{
    public static class DashboardEventsStorage
    {
        /// <summary>
        /// Default key callers can pass as storageKey.
        /// </summary>
        public const string dashboardEventsStorageKey = "dashboardEventsStorageKey";

        public static void SaveDashboardEventsOnStorage(string dashboardEventsAsJSON, string storageKey)
        {
            try
            {
                MHPlayerPrefs.SetPref(storageKey, dashboardEventsAsJSON);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }

        }

        public static string GetDashboardEventsFromStorageAsJSON(string storageKey)
        {
            string dashboardEventsAsJSON = string.Empty;

            try
            {

                dashboardEventsAsJSON = MHPlayerPrefs.GetPref(storageKey, string.Empty).ToString();

                if (string.IsNullOrEmpty(dashboardEventsAsJSON))
                {
                    return string.Empty;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
                return string.Empty;
            }

            return dashboardEventsAsJSON;
        }

        /// <summary>
        /// Unlike saving, clearing has no try/catch, so storage exceptions reach the caller.
        /// </summary>
        public static void ClearDashboardEventsOnStorage(string storageKey)
        {
            MHPlayerPrefs.SetPref(storageKey, string.Empty);
        }
    }
}
