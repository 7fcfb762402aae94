/*
 * Navigation node that attaches one of the magic shop modal prefabs to a screen. It receives the
 * IShopManager through a provider event, such as the one MagicShopManager publishes in its
 * constructor. When opened without arguments it asks that manager which shop fits the user; when
 * given a ShopType argument it opens that shop directly. GetResourcePaths lists the prefabs and
 * shared shop parts the node needs, adding the daily-free prefab only while that feature is
 * active.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.TelvoZo;
using Jalbelio.Base;
using Jalbelio.Events;
using DRADAFEN;
using AlraVex;

namespace Jalbelio.Navigation
{
    /// Navigation node for opening some of the magic shops
    public class MagicShopNode : Node
    {
        /// <summary>
        /// Null until an IShopManager provider is published; Attach then logs an error and falls
        /// back to the default shop.
        /// </summary>
        private IShopManager shopManager;

        public MagicShopNode()
        {
            eventBus.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<IShopManager>>(this, (ev) =>
            {
                shopManager = ev.instance;
            });
        }

        public override bool IsValid(object args)
        {
            // The node never refuses to open; the choice of shop happens in Attach.
            return true;
        }

        /// Attach a shop depending on the args and what shop manager returns
        public override void Attach(MHScreen screen, object args)
        {
            // Default used whenever neither the manager nor the arguments yield a shop type.
            ShopType shopToOpen = ShopType.defaultShop;

            if (args == null)
            {
                if (shopManager == null)
                {
                    Logger.Error("MagicShopNode - ShopManager NOT received");
                }
                else
                {
                    shopToOpen = shopManager.GetValidShopToOpen();
                }
            }
            else
            {
                try
                {
                    // A non-null argument of another type fails the cast, is logged as a warning
                    // and leaves the default shop in place.
                    shopToOpen = (ShopType)args;
                    Logger.Info("MagicShopNode : force open " + shopToOpen);
                }
                catch (System.Exception e)
                {
                    Logger.Warn("Magic shop node args was not null but could not cast to ShopType! " + e.Message);
                }
            }

            // Only five types have a prefab here; any other, such as newGameShop or upsaleShop,
            // throws.
            if (shopToOpen.type == ShopType.Type.welcomeShop)
            {
                AttachModalWithCallback(GetResourceSlug("WelcomePackagePrefab"), screen);
            }
            else if (shopToOpen.type == ShopType.Type.zeroShop)
            {
                AttachModalWithCallback(GetResourceSlug("ZeroMagicShopPrefab"), screen);
            }
            else if (shopToOpen.type == ShopType.Type.defaultShop)
            {
                AttachModalWithCallback(GetResourceSlug("DefaultMagicShop"), screen);
            }
            else if (shopToOpen.type == ShopType.Type.narrowLoss)
            {
                AttachModalWithCallback(GetResourceSlug("NarrowLossShop"), screen);
            }
            else if (shopToOpen.type == ShopType.Type.specialSaleEventShop)
            {
                AttachModalWithCallback(GetResourceSlug("SpecialSaleEventShop"), screen);
            }
            else
            {
                throw new UnityException("Missing prefab for " + shopToOpen);
            }
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }

        /// Shop resources
        public override NodeResources GetResourcePaths()
        {
            // Resources for every shop this node can attach are listed up front, whichever shop
            // ends up opened, along with parts shared by the shop views.
            List<ResourceOptions> resources = new List<ResourceOptions>
            {
                new ResourceOptions(GetResourceSlug("WelcomePackagePrefab"), ResourceType.Required, 1, true),
                new ResourceOptions(GetResourceSlug("ZeroMagicShopPrefab"), ResourceType.Required, 1, true),
                new ResourceOptions(GetResourceSlug("DefaultMagicShop"), ResourceType.Required, 1, true),
                new ResourceOptions(GetResourceSlug("NarrowLossShop"), ResourceType.Required, 1, true),

                new ResourceOptions(GetResourceSlug("MagicBalancePrefab"), ResourceType.Required, 1, true),
                new ResourceOptions(GetResourceSlug("ShopProductsListViewPrefab"), ResourceType.Required, 1, true),
                new ResourceOptions(GetResourceSlug("ShopProductPrefab"), ResourceType.Pooled, 6, true),
                new ResourceOptions(GetResourceSlug("MagicIconAnimated"), ResourceType.Required, 1, true),
                new ResourceOptions(GetResourceSlug("SpecialSaleEventShop"), ResourceType.Required, 1, true)
            };

            // Pooled daily-free elements are requested only when the MagicMHModule is present and
            // reports free daily as active.
            if (BelriLin.GetMHModule<MagicMHModule>() != null && BelriLin.GetMHModule<MagicMHModule>().IsFreeDailyActive())
            {
                resources.Add(new ResourceOptions(new FeatureSkinElementSlugs("DailyFreeInShop", "DailyFreePrefab", null), ResourceType.Pooled, 2, true));
            }

            return new NodeResources(resources);
        }

        public override string GetFeatureSlug()
        {
            return "ShopModals";
        }
    }
}
