/*
 * Hands a magic package's availability and claiming to a WelcomePackageManager received through a
 * provider request. Both constructors subscribe for that manager. IsValid stays false until the
 * manager arrives and then asks it, and Consume grants through the base package before marking the
 * welcome offer claimed.
 */
using System.Collections.Generic;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Shops;

namespace DRADAFEN
{
    public class WelcomeMagicPackage : MagicPackage
    {
        private WelcomePackageManager welcomePackageManager;
        
        public WelcomeMagicPackage(string sku, List<PayingStatus> target, OfferType type, List<ShopType> shopTypeList,
            bool isFree,
            IEnumerable<TagType> tags) : base(sku, target, type, shopTypeList, isFree, tags)
        {
            EventBus.Instance.AddListener<ProviderRequestAsync<WelcomePackageManager>>(this, e =>
            {
                welcomePackageManager = e.instance;
            });
        }
        
        public WelcomeMagicPackage(string sku, Dictionary<ShopType, List<PayingStatus>> target, OfferType type, bool isFree,
            IEnumerable<TagType> tags) : base(sku, target, type, isFree, tags)
        {
            EventBus.Instance.AddListener<ProviderRequestAsync<WelcomePackageManager>>(this, e =>
            {
                welcomePackageManager = e.instance;
            });
        }

        public override bool IsValid()
        {
            // The argument true is passed to the manager's own IsValid unchanged.
            return welcomePackageManager != null && welcomePackageManager.IsValid(true);
        }

        public override void Consume(PurchaseResult purchaseResult)
        {
            base.Consume(purchaseResult);
            // Runs for every result passed in, and needs the manager to have arrived; otherwise it
            // throws NullReferenceException.
            welcomePackageManager.Claim();
        }
    }
}
