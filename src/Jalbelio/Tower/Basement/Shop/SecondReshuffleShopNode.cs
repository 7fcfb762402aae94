/*
 * Navigation node for the second reshuffle shop modal. The constructor subscribes to the bus for
 * the shop manager and for shop modal results. IsValid asks the manager, if it is a
 * TowerMagicShopManager, whether the second new-game shop may open. Attach sets a flag, so only a
 * reshuffle shop result that comes after this node attached is handled. If that result has no
 * purchase, a new single-player game is published.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Navigation;
using Jalbelio.TelvoZo;

namespace Jalbelio.Tower.Basement.Shop
{
    /// <summary>
    /// After the player gives up in the new-game shop, offers a reshuffle instead when the magic
    /// shop manager says the second new-game shop may open. Closed without a purchase, the give-up
    /// goes on with a new game.
    /// </summary>
    public class SecondReshuffleShopNode : Node
    {
        private AlraVex.IShopManager shopManager;
        /// <summary>
        /// Set by Attach and cleared by the first reshuffle shop result after it. While it is
        /// clear, results are ignored.
        /// </summary>
        private bool attached;

        public SecondReshuffleShopNode()
        {
            eventBus.AddListener<StickyChannel.ProviderRequestAsync<AlraVex.IShopManager>>(this, (ev) =>
            {
                shopManager = ev.instance;
            });
            eventBus.AddListener<ShopChannel.ShopModalFinished>(this, (e) =>
            {
                if (attached && e.shopModel != null && e.shopModel.GetShopType() == DRADAFEN.ShopType.defaultReshuffleShop)
                {
                    // The flag is cleared before publishing, so a repeated result cannot start a
                    // second new game.
                    attached = false;
                    if (!e.userPurchased)
                    {
                        eventBus.Publish(new GameChannel.NewGameSinglePlayerPressed(false));
                    }
                }
            });
        }

        public override bool IsValid(object args)
        {
            // Until the manager has been provided, or when it is of another type, the node is not
            // valid.
            TowerMagicShopManager towerShopManager = shopManager as TowerMagicShopManager;
            return towerShopManager != null && towerShopManager.CanOpenSecondNewGameShop();
        }

        public override void Attach(MHScreen screen, object args)
        {
            attached = true;
            AttachModalWithCallback(GetResourceSlug("SecondReshuffleShop"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override NodeResources GetResourcePaths()
        {
            return new NodeResources(new List<ResourceOptions>
            {
                new ResourceOptions(GetResourceSlug("SecondReshuffleShop"), ResourceType.Required, 1, true),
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
