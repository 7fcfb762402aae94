/*
 * Free diamond reward on a cooldown. The last claim is stored as a Unix timestamp in prefs. The
 * remaining time is the module's cooldown minus the seconds since that claim, clamped at zero, and
 * the reward can be claimed only when it reaches zero.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using DRADAFEN;

namespace Jalbelio.Currencies.Rewards
{
    public class FreeDiamondsCooldown: BelriLin, IFreeCurrencyReward
    {
         private string rewardCooldownKey = "diamondsCooldownKey";
         private int secondsCooldown = -1;

        public FreeDiamondsCooldown()
        {
            secondsCooldown = GetMHModule<DiamondsMHModule>().dailySecondsCD.AsInt;
        }

        public bool CanBeClaimed()
        {
            return GetRemainingSeconds() == 0;
        }

        public void AtClaim(CurrencyPackage package)
        {
            SetLastClaim();
            EventBus.Instance.Publish(new CurrenciesChannel.RewardWasClaimed<FreeDiamondsCooldown>(this, package));
        }

        /// <summary>
        /// secondsAgo backdates the claim: with a 3600-second cooldown, SetLastClaim(600) leaves
        /// 3000 seconds remaining.
        /// </summary>
        public void SetLastClaim(int secondsAgo = 0)
        {
            MHPlayerPrefs.SetPref(rewardCooldownKey, DateTimeUtil.GetUnixTimestamp() - secondsAgo);
            this.Log("DailyFreeProvider - Reward : StartRewardCooldown for " + this.GetRemainingSeconds());
        }

        public int GetRemainingSeconds()
        {
            // With no stored claim, the default is secondsCooldown itself. That makes pastSeconds
            // far larger than the cooldown, so a reward that was never claimed is available at
            // once.
            int pastSeconds = DateTimeUtil.GetUnixTimestamp() - MHPlayerPrefs.GetPref(rewardCooldownKey, secondsCooldown);
            int remainedSeconds = secondsCooldown - pastSeconds;
            remainedSeconds = remainedSeconds < 0 ? 0 : remainedSeconds;

            return remainedSeconds;
        }

        public CurrencyName GetCurrencyType()
        {
            return CurrencyName.Diamonds;
        }

        public int GetQuantity()
        {
            return GetMHModule<DiamondsMHModule>().dailyQuantity.AsInt;
        }
    }
}
