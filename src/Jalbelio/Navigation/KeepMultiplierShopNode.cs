/*
 * Navigation node for the keep-multiplier shop. It captures the user manager from the event bus.
 * Each IsValid call builds a fresh ShopModel for the keepMultiplierShop type and the user's paying
 * status, and the node is valid only when that model has packages. The modal attached later
 * receives that same model in CustomModalSetup.
 */
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using DRADAFEN;
using UnityEngine;

namespace Jalbelio.Navigation {
    public class KeepMultiplierShopNode:Node {
        private ShopModel shopmodel;
        private AlraVex.UserManager userManager;
        
        public KeepMultiplierShopNode() {
            EventBus.Instance.AddListener<ProviderRequestAsync<AlraVex.UserManager>>(this, (e) => {
                userManager = e.instance;
        });
        }
        
        public override bool IsValid(object args) {
            
          // userManager is dereferenced here, so it must have arrived through the provider event
          // before this runs.
          shopmodel = new ShopModel(ShopType.keepMultiplierShop, OfferType.none, userManager.UserPayingStatus, null, true);
          return shopmodel != null && shopmodel.HasPackages();
        }

        public override void Attach(MHScreen screen, object args) {
            AttachModalWithCallback(GetResourceSlug("KeepMultiplierShop"), screen);
        }

        public override void Deattach(MHScreen screen, object args) {
            //Node Not Supported
        }

        protected override void CustomModalSetup(GameObject go) {
            // Hands over the model built by the latest IsValid call; if IsValid has not run, the
            // modal receives null.
            go.GetComponent<KeepMultiplierShopModal>().Init(shopmodel);
        }

        public override string GetFeatureSlug() {
            return "ShopModals";
        }
    }
}
