/*
 * Offers a free diamond package paid for by watching a rewarded ad instead of a store purchase.
 * The constructor builds a single DiamondProduct from the module's fallback quantity and
 * subscribes to the ad provider and to watch-end events. IsValid gates the offer on the ad
 * cooldown, on cross-promo interstitials for the rewarded shop placement and on a loaded ad.
 * WatchAd starts the ad, and AtWatchEnd turns the outcome into a Consume call plus a PurchaseEnd
 * event.
 */
using System.Collections.Generic;
using CrossPromo;
using Jalbelio;
using Jalbelio.AdsFree;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;

namespace DRADAFEN
{
    public class RewardedAdDiamondPackage : DiamondPackage, IFreePackage, IRewardedAdPackage
    {
        protected DiamondProduct product;
        IRewardedAdProvider adsProvider;
        RewardedAdMHModule rewardedAdModuleInstance;

        public RewardedAdDiamondPackage(List<PayingStatus> payingStatus)
            : base("ads_free", payingStatus, OfferType.none,
                new List<ShopType> {ShopType.defaultDiamondsShop, ShopType.zeroDiamondsShop}, true)
        {
            // Indexes payingStatus[0], so an empty list throws here.
            sku = "ads_free_" + payingStatus[0];
            
            isStorePackage = false;
            rewardedAdModuleInstance = BelriLin.GetMHModule<RewardedAdMHModule>();
            isFree = true;
            EventBus.Instance.AddListener<ProviderRequestAsync<IRewardedAdProvider>>(this, AtRewardedAdProvider);
            EventBus.Instance.AddListener<RewardedAdChannel.WatchEnd>(this, AtWatchEnd);
            
            // The diamond amount is read once at construction; later changes to fallback_qty do
            // not reach this product.
            var counter = BelriLin.GetMHModule<RewardedAdMHModule>().fallback_qty.AsInt;
            
            product = new DiamondProduct(counter, "free");
            products = new List<IAPProduct> {product};
        }

        public override bool IsValid()
        {
            // The offer is valid only when three things hold: a cooldown exists and CanBeClaimed
            // returns true, interstitials exist for REWARDED_IN_SHOP, and the provider reports an
            // ad.
            var cooldownValid = rewardedAdModuleInstance.cooldown == null || !rewardedAdModuleInstance.cooldown.CanBeClaimed();
            var hasInterstitials = MHCrossPromo.GetInstance().HasAnyValidInterstitials(RalraLio.PlacementZone.REWARDED_IN_SHOP);
            var adsProviderValid = adsProvider != null && adsProvider.HasAd();

            if (!cooldownValid && hasInterstitials && adsProviderValid)
            {
                this.Log("AdsFree is  valid ");
                return true;
            }

            return false;
        }
        
        public override void Consume(PurchaseResult purchaseResult)
        {
            base.Consume(purchaseResult);
            // Runs after base.Consume for every result passed in, and dereferences cooldown
            // without a null check.
            rewardedAdModuleInstance.cooldown.AtClaim(this);
            this.Log("Ads free cooldown increased " + rewardedAdModuleInstance.cooldown);
        }

        void AtRewardedAdProvider(ProviderRequestAsync<IRewardedAdProvider> ev)
        {
            adsProvider = ev.instance;
        }

        public IFreePackageType GetFreeType()
        {
            return IFreePackageType.AdsReward;
        }

        public void ProductWasViewedInShop(ShopType type)
        {
            EventBus.Instance.Publish(new RewardedAdChannel.WatchButtonVisible(type, this));
        }
        
        public void WatchAd()
        {
            // adsProvider stays null until the provider request arrives. If IsValid has returned
            // true, the provider has been set.
            adsProvider.WatchAd();
        }

        protected void AtWatchEnd(RewardedAdChannel.WatchEnd ev)
        {
            // Subscribed in the constructor, this handler reacts to every WatchEnd on the bus. A
            // successful watch is consumed as skippedFlow, which DiamondProduct grants; a failed
            // one goes through Consume with failed and publishes a failed PurchaseEnd.
            if (ev.result)
            {
                Consume(PurchaseResult.skippedFlow);
                EventBus.Instance.Publish(new IAPChannel.PurchaseEnd(this, PurchaseResult.skippedFlow, null));
            }
            else
            {
                Consume(PurchaseResult.failed);
                EventBus.Instance.Publish(new IAPChannel.PurchaseEnd(this, PurchaseResult.failed, null));
            }
        }
    }
}
