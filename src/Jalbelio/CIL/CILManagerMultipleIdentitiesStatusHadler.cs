/*
 * Saves a CILManagerMultipleIdentitiesStatus to player preferences as its enum name under one
 * fixed key, and reads it back by parsing that name into the enum. Both directions log any
 * exception and swallow it. Reading falls back to NotStarted when nothing is stored or when the
 * stored text cannot be parsed.
 */
using System;
using UnityEngine;

namespace Jalbelio.CIL
{
    public static class CILManagerMultipleIdentitiesStatusHadler
    {
        const string cilManagerStatusKey = "cilManagerStatusStorageKey";

        public static void SaveStatusOnStorage(CILManagerMultipleIdentitiesStatus status)
        {
            try
            {
                MHPlayerPrefs.SetPref(cilManagerStatusKey, status.ToString());
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        public static CILManagerMultipleIdentitiesStatus GetStatusFromStorage()
        {
            CILManagerMultipleIdentitiesStatus cilManagerStatus = CILManagerMultipleIdentitiesStatus.NotStarted;

            try
            {
                string data = MHPlayerPrefs.GetPref(cilManagerStatusKey, string.Empty).ToString();

                if (string.IsNullOrEmpty(data))
                    return cilManagerStatus;

                // Enum.Parse throws on a name it does not recognise, which skips this assignment,
                // so the catch leaves the NotStarted default in place.
                cilManagerStatus = (CILManagerMultipleIdentitiesStatus)Enum.Parse(typeof(CILManagerMultipleIdentitiesStatus), data);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            return cilManagerStatus;
        }
    }
}
