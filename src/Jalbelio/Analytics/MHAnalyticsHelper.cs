/*
 * Static helpers for analytics payloads: device user references read from stored preference
 * arrays, and HTTP proxy settings read from the Android Java system properties.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.Analytics
{
    public static class MHAnalyticsHelper
    {
        public static string GetDeviceUserReferencesAsText()
        {
            return string.Join(",", GetDeviceUserReferences());
        }

        /// <summary>
        /// Merges split test references and then cil references, keeping first-seen order and
        /// dropping duplicates, and a missing preference counts as empty. Example: [a, b] and [b,
        /// c] give a, b, c, which GetDeviceUserReferencesAsText joins as "a,b,c".
        /// </summary>
        public static string[] GetDeviceUserReferences()
        {
            List<string> devUserReferences = new List<string>();

            var splitTestReferences = MHPlayerPrefs.GetPrefArray("split_tests_refs", new string[] { });
            var cilReferences = MHPlayerPrefs.GetPrefArray("cil_refs", new string[] { });

            foreach (var splitTestRef in splitTestReferences)
            {
                if (!devUserReferences.Contains(splitTestRef))
                {
                    devUserReferences.Add(splitTestRef);
                }
            }

            foreach (var cilRef in cilReferences)
            {
                if (!devUserReferences.Contains(cilRef))
                {
                    devUserReferences.Add(cilRef);
                }
            }

            return devUserReferences.ToArray();
        }

        static public Dictionary<string, string> GetProxyData()
        {
            var proxyURL = (string)null;
            var proxyPort = (string)null;

            // Either value is null when its property is unset, since java.lang.System.getProperty
            // returns null for a key it lacks.
            var javaSystem = new AndroidJavaClass("java.lang.System");
            proxyURL = javaSystem.CallStatic<string>("getProperty", "http.proxyHost");
            proxyPort = javaSystem.CallStatic<string>("getProperty", "http.proxyPort");

            var proxyInfo = new Dictionary<string, string>();
            proxyInfo.Add("url", proxyURL);
            proxyInfo.Add("port", proxyPort);

            return proxyInfo;
        }
    }
}
