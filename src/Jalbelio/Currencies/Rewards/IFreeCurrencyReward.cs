/*
 * Contract for a free currency reward. It checks whether the reward can be claimed, applies a
 * claim with a package, and reads the remaining seconds, currency and quantity. It also sets the
 * last claim, with secondsAgo defaulting to 0.
 */
using UnityEngine;

using Jalbelio.Currencies;
using DRADAFEN;

namespace Jalbelio.Currencies.Rewards
{
    public interface IFreeCurrencyReward
    {
        bool CanBeClaimed();
        
        void AtClaim(CurrencyPackage package);

        int GetRemainingSeconds();

        CurrencyName GetCurrencyType();

        int GetQuantity();
        
        void SetLastClaim(int secondsAgo = 0);
    }
}
