/*
 * Supplies rewarded ads through cross-promo interstitials for the REWARDED_IN_SHOP zone and
 * registers itself as a sticky provider. WatchAd subscribes to the ad-finished and
 * cross-promo-closed events before showing the interstitial. Whichever of those arrives first
 * decides the single WatchEnd.
 */
namespace Jalbelio.AdsFree
{
    using CrossPromo;
    using Jalbelio.Base;
    using Jalbelio.Events;
    using static Jalbelio.Events.XPromoChannel;
    using Jalbelio.Framework;
    using UnityEngine;
    using Logger = global::Logger;

    public class XPromoRewardedAdProvider : BelriLin , IRewardedAdProvider
    {
        /// <summary>
        /// Both flags are reset at each WatchAd and record which of the two closing events has
        /// arrived.
        /// </summary>
        private bool xpromoClosed = false;
        private bool adFinished = false;

        public XPromoRewardedAdProvider()
        {
            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<IRewardedAdProvider>(this));
        }
        public bool HasAd()
        {
            return MHCrossPromo.GetInstance().HasAnyValidInterstitials(RalraLio.PlacementZone.REWARDED_IN_SHOP);
        }

        public int GetNextRewardQuantity()
        {
            return 1;
        }

        public void WatchAd()
        {
            xpromoClosed = false;
            adFinished = false;
            // Subscribing before ShowAnyInterstitialType means an event raised during the show is
            // still caught.
            EventBus.Instance.AddListener<RewardedAdChannel.RewardedAdFinished>(this, AtRewardedAdClosed);
            EventBus.Instance.AddListener<XPromoClosed>(this, AtXpromoClosed);


            EventBus.Instance.Publish(new RewardedAdChannel.WatchStart());
            MHCrossPromo.GetInstance().ShowAnyInterstitialType(RalraLio.PlacementZone.REWARDED_IN_SHOP);
        }

        private void AtRewardedAdClosed(RewardedAdChannel.RewardedAdFinished e)
        {
            adFinished = true;
            // A finish that arrives after the close gets no WatchEnd, because the close already
            // sent a failed one.
            if (xpromoClosed)
            {
                Logger.Error("Rewarded ad closed after Xpromo closed!!! Rewarded success = " + e.result);
                return;
            }
            EventBus.Instance.Publish(new RewardedAdChannel.WatchEnd(result: e.result, quantityReward: this.GetNextRewardQuantity()));
        }
        private void AtXpromoClosed(XPromoClosed e)
        {
            xpromoClosed = true;
            // A close without a finish counts as failure with no reward. If the ad finished first,
            // its WatchEnd was already sent.
            if (!adFinished)
            {
                EventBus.Instance.Publish(new RewardedAdChannel.WatchEnd(result: false, quantityReward: 0));
            }
            // Listeners are removed only when the cross-promo closes, not when the ad finishes.
            EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
