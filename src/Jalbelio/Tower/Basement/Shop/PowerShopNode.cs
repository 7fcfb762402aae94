/*
 * Navigation node for the power refill shop modal. It is valid only while the basement event is
 * active. It attaches the modal from the ShopModals feature and lists the modal, the product list
 * view and the product prefab for preloading. GetShopResource is the single override point: a
 * subclass changes the modal prefab used by both Attach and GetResourcePaths.
 */
using System.Collections.Generic;
using Jalbelio.Navigation;
using Jalbelio.TelvoZo;

namespace Jalbelio.Tower.Basement.Shop
{
    /// <summary>
    /// Opens the power refill shop while the basement event is on.
    /// </summary>
    public class PowerShopNode : Node
    {
        protected virtual string GetShopResource()
        {
            return "PowerShop";
        }

        public override bool IsValid(object args)
        {
            return BasementPlayerStorage.Instance != null && BasementPlayerStorage.Instance.IsActive();
        }

        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug(GetShopResource()), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override NodeResources GetResourcePaths()
        {
            // Only the product prefab is Pooled; the modal and the list view are Required.
            return new NodeResources(new List<ResourceOptions>
            {
                new ResourceOptions(GetResourceSlug(GetShopResource()), ResourceType.Required, 1, true),
                new ResourceOptions(GetResourceSlug("ShopProductsListViewPrefab"), ResourceType.Required, 1, true),
                new ResourceOptions(GetResourceSlug("ShopProductPrefab"), ResourceType.Pooled, 4, true)
            });
        }

        public override string GetFeatureSlug()
        {
            return "ShopModals";
        }
    }
}
