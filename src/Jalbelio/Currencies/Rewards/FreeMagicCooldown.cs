/*
 * Free magic reward on a cooldown. It stores its last claim time under its own prefs key, so its
 * timer is separate from the diamond reward's. The remaining seconds are the cooldown minus the
 * time since that claim, floored at zero, and claiming is allowed only at zero.
 */
using UnityEngine;
using Jalbelio;
using Jalbelio.Base;
using Jalbelio.Events;
using DRADAFEN;

namespace Jalbelio.Currencies.Rewards
{
    public class FreeMagicCooldown : BelriLin, IFreeCurrencyReward
    {
        private string rewardCooldownKey = "rewardCooldownKey";
        private int secondsCooldown = -1;

        /// <summary>
        /// When true, every GetRemainingSeconds call writes a log line, including the one made
        /// inside SetLastClaim.
        /// </summary>
        private bool debugEnabled = true;

        public FreeMagicCooldown()
        {
            secondsCooldown = GetMHModule<MagicMHModule>().dailySecondsCD.AsInt;
        }

        public bool CanBeClaimed()
        {
            return GetRemainingSeconds() == 0;
        }

        public void AtClaim(CurrencyPackage package)
        {
            SetLastClaim();
            EventBus.Instance.Publish(new CurrenciesChannel.RewardWasClaimed<FreeMagicCooldown>(this, package));
        }

        public void SetLastClaim(int secondsAgo = 0)
        {
            MHPlayerPrefs.SetPref(rewardCooldownKey, DateTimeUtil.GetUnixTimestamp() - secondsAgo);
            if (debugEnabled) Logger.Info("DailyFreeProvider - Reward : StartRewardCooldown for " + this.GetRemainingSeconds());
        }
        

        public int GetRemainingSeconds()
        {
            // Example: a cooldown of 86400, a last claim at 1000 and a current time of 5000 give
            // 4000 seconds past and 82400 remaining. With no stored claim, the default equals the
            // cooldown, so the result is 0.
            int pastSeconds = DateTimeUtil.GetUnixTimestamp() - MHPlayerPrefs.GetPref(rewardCooldownKey, secondsCooldown);
            int remainedSeconds = secondsCooldown - pastSeconds;
            remainedSeconds = remainedSeconds < 0 ? 0 : remainedSeconds;

            if (debugEnabled) Logger.Info("DailyFreeProvider - Reward : remainedSeconds for Cooldown = " + remainedSeconds);

            return remainedSeconds;
        }

        public CurrencyName GetCurrencyType()
        {
            return CurrencyName.Magic;
        }

        public int GetQuantity()
        {
            return GetMHModule<MagicMHModule>().dailyQuantity.AsInt;
        }
    }
}
