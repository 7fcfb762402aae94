/*
 * Counts rewarded diamond ads against two caps read from RewardedAdMHModule. The per-session count
 * lives in memory, while the daily count lives in MHPlayerPrefs next to a stored reset timestamp.
 * CanBeClaimed, through CanSeeMoreAds, allows another ad only while both caps have room. AtClaim
 * calls SetLastClaim to raise both counts and then publishes RewardWasClaimed. A limit-reached
 * event fires when a count hits its maximum, and most methods log exceptions instead of throwing.
 */
namespace Jalbelio.AdsFree
{
    using Jalbelio.Base;
    using Jalbelio.Currencies;
    using static Jalbelio.Currencies.CurrenciesChannel;
    using Jalbelio.Currencies.Rewards;
    using Jalbelio.Events;
    using DRADAFEN;
    using UnityEngine;

    public class RewardedAdCooldownDiamonds : BelriLin, IFreeCurrencyReward
    {
        /// <summary>
        /// Kept only in memory, so it starts at 0 for each new instance. ResetSessionLimit also
        /// sets it back to 0.
        /// </summary>
        protected int sessionAdsWatched;
        protected RewardedAdMHModule moduleInstance;
        /// <summary>
        /// Pref key for the timestamp of the last daily reset. key_count holds the number of ads
        /// watched since that reset.
        /// </summary>
        protected string key_date = "ads_free_unix";
        protected string key_count = "ads_free_watched";
        public RewardedAdCooldownDiamonds()
        {
            moduleInstance = Base.BelriLin.GetMHModule<RewardedAdMHModule>();
            // Registers this instance on the event bus through a sticky ProviderRequestAsync
            // event.
            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<RewardedAdCooldownDiamonds>(this));
        }

        protected bool CanSeeAdsSessionLimit()
        {
            try
            {
                // Example with a max of 5: after 4 ads, 5 > 4 allows one more; after 5 ads, 5 > 5
                // blocks. A null module or any exception also blocks.
                return
                    moduleInstance != null
                    && (!moduleInstance.session_limit_enabled.AsBool
                        || moduleInstance.session_limit_max_count.AsInt > sessionAdsWatched);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        protected bool CanSeeAdsHoursLimit()
        {
            try
            {
                int unixNow = DateTimeUtil.GetUnixTimestampDate();
                int dayreseted_at = MHPlayerPrefs.GetPref(key_date, 0);
                // A missing pref reads as 0, which is older than any current stamp, so the first
                // check resets. The reset rewrites the stamp and deletes the count.
                if(dayreseted_at < unixNow)
                {
                    this.Log("Reset daily limit because now " + unixNow + " > old " + dayreseted_at);
                    ResetDailyLimit();
                }

                // When the daily limit is disabled, this returns true and no daily limit applies.
                return
                    moduleInstance != null
                    && (!moduleInstance.daily_limit_enabled.AsBool
                        || moduleInstance.daily_limit_max_count.AsInt > MHPlayerPrefs.GetPref(key_count, 0));
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        public bool CanSeeMoreAds()
        {
            // The hours check runs first, so its daily reset still happens when the session cap
            // would block.
            return CanSeeAdsHoursLimit() && CanSeeAdsSessionLimit();
        }

        public void ResetDailyLimit()
        {
            try
            {
                int unixNow = DateTimeUtil.GetUnixTimestampDate();
                MHPlayerPrefs.SetPref(key_date, unixNow);
                // Deleting the count makes later reads fall back to the default of 0.
                MHPlayerPrefs.DeletePref(key_count);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void ResetSessionLimit()
        {
            sessionAdsWatched = 0;
        }

        public bool CanBeClaimed()
        {
            return CanSeeMoreAds();
        }

        public void AtClaim(CurrencyPackage package)
        {
            try
            {
                SetLastClaim();
                EventBus.Instance.Publish(new RewardWasClaimed<RewardedAdCooldownDiamonds>(this, package));
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public int GetRemainingSeconds()
        {
            return -1;
        }

        public CurrencyName GetCurrencyType()
        {
            return CurrencyName.Diamonds;
        }

        public int GetQuantity()
        {
            return -1;
        }
        
        public void SetLastClaim(int secondsAgo = 0)
        {
            try
            {
                // The session counter rises even when the session limit is disabled. The check
                // uses ==, so the event fires only on the claim that reaches the cap.
                sessionAdsWatched++;
                if (moduleInstance.session_limit_enabled.AsBool && sessionAdsWatched == moduleInstance.session_limit_max_count.AsInt)
                {
                    EventBus.Instance.Publish(new RewardedAdChannel.RewardedAdLimitReached(RewardedAdLimitType.Session, CurrencyName.Diamonds));
                }

                int dayWatched = MHPlayerPrefs.GetPref(key_count, 0);
                dayWatched++;
                // Example with a max of 10: a stored 9 becomes 10 here and the Daily event fires.
                // CanSeeAdsHoursLimit then sees 10 > 10 as false.
                if (moduleInstance.daily_limit_enabled.AsBool && dayWatched == moduleInstance.daily_limit_max_count.AsInt)
                {
                    EventBus.Instance.Publish(new RewardedAdChannel.RewardedAdLimitReached(RewardedAdLimitType.Daily, CurrencyName.Diamonds));
                }

                // Mathf.Max keeps the stored daily count at 1 or more after any claim.
                MHPlayerPrefs.SetPref("ads_free_watched", Mathf.Max(1, dayWatched));
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public override string ToString()
        {
            try
            {
                // Shows each cap as count/max. A null module throws here, and the method then
                // returns AdsFreeCDError.
                return
                    $"[AdsFreeCooldownDiamonds: session:{sessionAdsWatched}/{moduleInstance.session_limit_max_count.AsInt} daily:{MHPlayerPrefs.GetPref("ads_free_watched", 0)}/{moduleInstance.daily_limit_max_count.AsInt}";
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return "AdsFreeCDError";
            }
        }
    }
}
