/*
 * A toast that carries a currency reward, plus a custom secondary reward and a leaderboard rank.
 * Unity serialization does not store the Action callbacks, so after loading, OnAfterDeserialize
 * rebuilds showCallback. It grants the primary reward by currency name and the secondary one by
 * custom name, and for leaderboard rewards it also reports the payout with the rank.
 */
using System;
using UnityEngine;
using Jalbelio.Currencies;
using Jalbelio.Events;

namespace Jalbelio.ToastNotifications
{
    [Serializable]
    public class RewardToastNotification : BaseToastNotification, ISerializationCallbackReceiver
    {
        public int rank;
        public int rewardAmount;
        /// <summary>
        /// Set by the view the first time the collect animation is handled, so it is not repeated.
        /// </summary>
        public bool rewardPayedOut;
        public CurrencyName rewardName;
        public CurrencyUpdateSource rewardSource;
        public int secondaryRewardAmount;
        public string secondaryRewardName;
        public CurrencyUpdateSource secondaryRewardSource;

        public void OnBeforeSerialize() { }

        public void OnAfterDeserialize()
        {
            showCallback = (GameObject toast) =>
            {
                EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyByName(rewardName, rewardAmount, rewardSource));
                EventBus.Instance.Publish(new CurrenciesChannel.UpdateCustomCurrency(secondaryRewardAmount, secondaryRewardName, secondaryRewardSource));
                if (rewardSource == CurrencyUpdateSource.LeaderboardReward)
                {
                    EventBus.Instance.Publish(new LeaderboardChannel.PayedOutLeaderboardRewards(rewardName, rewardAmount, rewardSource, rank));
                }
            };
        }
    }
}
