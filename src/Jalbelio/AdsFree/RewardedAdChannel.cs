/*
 * Defines the rewarded-ad events as classes nested inside one GameEvent base, so every event
 * carries the same channelName. WatchStart and WatchEnd bracket a single ad view, and WatchEnd
 * carries success plus the reward amount. RewardedAdFinished carries the raw outcome that the
 * cross-promo provider turns into WatchEnd. RewardedAdLimitReached announces that a session or
 * daily cap was hit for a currency.
 */
namespace Jalbelio.AdsFree
{
    using DRADAFEN;
    using Jalbelio.Currencies;
    using Jalbelio.Events;

    public class RewardedAdChannel : GameEvent
    {
        public string channelName = "AdsFreeChannel";
        
        public class WatchStart : RewardedAdChannel
        {
            public WatchStart(CurrencyPackage shopPackage = null)
            {
                
            }
        }

        public class WatchEnd : RewardedAdChannel
        {
            public bool result { get; private set; }
            public int quantityReward { get; private set; }
            public WatchEnd(bool result, int quantityReward, CurrencyPackage shopPackage = null)
            {
                this.result = result;
                this.quantityReward = quantityReward;
            }
        }

        public class WatchButtonVisible : RewardedAdChannel
        {
            /// <summary>
            /// Only the package is kept. The shop type argument is not stored on the event.
            /// </summary>
            public CurrencyPackage shopPackage { get; private set; }
            public WatchButtonVisible(ShopType parentShopType, CurrencyPackage shopPackage)
            {
                this.shopPackage = shopPackage;
            }
        }
        
        public class RewardedAdFinished : RewardedAdChannel
        {
            public bool result { get; private set; }
            public RewardedAdFinished(bool result)
            {
                this.result = result;
            }
        }

        public class RewardedAdLimitReached : RewardedAdChannel
        {
            /// <summary>
            /// Session or Daily, as published by RewardedAdCooldownDiamonds.SetLastClaim.
            /// </summary>
            public RewardedAdLimitType limitType { get; private set; }
            public CurrencyName currency { get; private set; }

            public RewardedAdLimitReached(RewardedAdLimitType limitType, CurrencyName currency)
            {
                this.limitType = limitType;
                this.currency = currency;
            }
        }
    }
}
