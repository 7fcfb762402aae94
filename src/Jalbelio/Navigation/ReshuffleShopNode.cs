/*
 * Opens the reshuffle shop as a modal whenever asked, and declares what it loads: the shop modal
 * and the product list view as required resources and the product entry as a pooled one.
 */
using System.Collections.Generic;
using Jalbelio.TelvoZo;

namespace Jalbelio.Navigation
{
    /// <summary>
    /// Opens the reshuffle shop (the reshuffle button with no reshuffle left).
    /// </summary>
    public class ReshuffleShopNode : Node
    {
        public override bool IsValid(object args)
        {
            // No condition is checked, so the node can be opened at any time it is requested.
            return true;
        }

        public override void Attach(MHScreen screen, object args)
        {
            // The ReshuffleShop slug here must match the first entry of GetResourcePaths; renaming
            // one means renaming the other.
            AttachModalWithCallback(GetResourceSlug("ReshuffleShop"), screen);
        }

        /// <summary>
        /// Closing the shop needs no cleanup.
        /// </summary>
        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override NodeResources GetResourcePaths()
        {
            return new NodeResources(new List<ResourceOptions>
            {
                new ResourceOptions(GetResourceSlug("ReshuffleShop"), ResourceType.Required, 1, true),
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
