/*
 * Rewarded-ad limit kinds, Session or Daily, and a contract that checks for an ad, gives the next
 * reward quantity, and watches the ad.
 */
using UnityEngine;

namespace Jalbelio.AdsFree
{
    public enum RewardedAdLimitType
    {
        Session,
        Daily
    }

    public interface IRewardedAdProvider
    {
        bool HasAd();

        int GetNextRewardQuantity();

        void WatchAd();
    }
}
