/*
 * Reads an install referral string from an Android Java class, records that one was found in
 * MHPlayerPrefs, and turns its query-style parameters into a cross-promotion install event on the
 * EventBus. The constructor checks at once and, if no referral has been recorded yet, schedules
 * one more check five seconds later through a DOTween sequence. A referral is cleared on the Java
 * side once read, and the parser picks among three parameter sets in a fixed priority order.
 */
using System;
using UnityEngine;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using CrossPromo;

public class ReferralTracker : BelriLin {
    private const string key = "installReferralKey";
    private bool foundIt = false;

    public ReferralTracker() {
        // Reads the stored flag first: if an earlier run recorded a referral, no retry is
        // scheduled, though CheckReferral still runs once.
        foundIt = MHPlayerPrefs.GetPref(key, false);
        CheckReferral();
        if (!foundIt) {
            //Retrieving the referral can take time, so try once more after 5 seconds. If that fails, nothing else
            Sequence sequence = DOTween.Sequence();
            sequence.AppendInterval(5f);
            sequence.AppendCallback(CheckReferral);
            sequence.Play();
        }
    }

    void CheckReferral()
    {
        // Any exception from the Java bridge is logged rather than thrown, so a failed check
        // leaves foundIt unchanged and allows the scheduled retry.
        try {
            AndroidJavaObject installReceiver = new AndroidJavaObject ("com.jalbelio.unityinstalltracker.v2.InstallReceiver");
            if (installReceiver != null) {
                string refe = installReceiver.CallStatic<string> ("getRef");
                if (refe != null && refe.Length > 0) {
                    // Clears the stored value before handling it, so the same referral is not read
                    // again by a later check.
                    installReceiver.CallStatic ("clearRef");
                    SendReferralEvent (Uri.UnescapeDataString (refe));
                }
            }
        } catch (Exception e) {
            Logger.Error ("ReferralTracker ex " + e);
        }
    }

    void SendReferralEvent (string referral)
    {
        // Persists the found flag before parsing, so even a referral without known parameters
        // stops future retries.
        MHPlayerPrefs.SetPref (key, true);
        foundIt = true;

        Logger.Info ("ReferralTracker got result: " + referral);
        string[] referralTokens = referral.Split ('&');
        string banner = string.Empty;
        string version = string.Empty;
        string placementZone = string.Empty;
        string zone = string.Empty;
        string xPromoSource = string.Empty;
        string target = string.Empty;

        // Parse the referral vars.
        banner = GetParamFromArray ("b", referralTokens);
        version = GetParamFromArray ("v", referralTokens);
        placementZone = GetParamFromArray ("p", referralTokens);
        zone = GetParamFromArray ("z", referralTokens);
        xPromoSource = GetParamFromArray ("s_app", referralTokens);
        target = GetParamFromArray ("t_app", referralTokens);

        // Parameter sets are tried in priority order: a non-empty p value, then af_tranid, then
        // the utm fields. Only the first matching set publishes an event.
        if (!string.IsNullOrEmpty (placementZone)) {
            Logger.Info ("ReferralTracker found params: " + banner + " " + version + " " + placementZone + " " + zone + " " + xPromoSource + " " + target);
            EventBus.Instance.Publish (new XPromoChannel.LogEvent () {
                eventType = CrossPromo.EventType.INSTALL,
                banner = banner,
                version = version,
                placementZone = RalraLio.PlacementZone.GetEnum (placementZone),
                zone = zone,
                source = xPromoSource,
                target = target

            });
        } else {
            // Try search AppsFlyer params
            string appsFlyerTransId = GetParamFromArray ("af_tranid", referralTokens);
            // This branch publishes only pid and c; the values parsed above are not sent.
            if (!string.IsNullOrEmpty (appsFlyerTransId)) {
                string publisherId = GetParamFromArray ("pid", referralTokens);
                string campaignName = GetParamFromArray ("c", referralTokens);
                Logger.Info ("ReferralTracker found AppsFlyer params: " + publisherId + " " + campaignName);
                EventBus.Instance.Publish(new XPromoChannel.XPromoInstallFromAppsFlyer(publisherId, campaignName));
            } else {
                string utm_campaign = GetParamFromArray ("utm_campaign", referralTokens);
                string utm_medium = GetParamFromArray ("utm_medium", referralTokens);
                string utm_source = GetParamFromArray ("utm_source", referralTokens);

                Logger.Info ("ReferralTracker found params: " + utm_campaign + " " + utm_medium + " " + utm_source);
                // The identifier prefers utm_campaign, then utm_medium, then utm_source. For
                // example, "utm_source=a&utm_medium=b" gives "b", and with all three empty it
                // stays empty.
                string identifier = utm_source;
                if (!string.IsNullOrEmpty(utm_campaign)) {
                    identifier = utm_campaign;
                } else if (!string.IsNullOrEmpty(utm_medium)) {
                    identifier = utm_medium;
                }

                EventBus.Instance.Publish (new XPromoChannel.XpromoInstallFromOtherSource (
                    identifier,
                    utm_source,
                    target, banner, version, zone)
                );                
            }
        }
    }

    /// <summary>
    /// Returns the text after the first '=' of the first token that starts with paramName followed
    /// by '=', or an empty string when no token does. The start-of-token test keeps "s_app=x" from
    /// matching "p", and "b=x=y" yields "x=y".
    /// </summary>
    string GetParamFromArray (string paramName, string[] array)
    {
        foreach (string t in array) {
            if (t.Contains (paramName + "=") && t.IndexOf (paramName + "=") == 0) {
                return t.Substring (t.IndexOf ("=") + 1);
            }
        }

        return string.Empty;
    }
}
