/*
 * Builds the basement inventory grid when the modal is shown. For each value of the InventoryItem
 * enum it creates a named slot under gridContainer, then asks the slot system over the event bus
 * to attach a Tile prefab into that slot. Each tile gets its matching inventoryItems entry and a
 * Locked, Disabled or Unlocked status, worked out from the tutorial step stored under "basement"
 * and from values in BasementPlayerStorage. The modal lifecycle sets the order: attach stores the
 * view model, show runs Init, exit drops this object's bus listeners, and the end of the out
 * animation releases pooled tiles and scraps balance views. The upgrade style chooses between the
 * regular and scraps backgrounds.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Framework.FTUE;
using Jalbelio.Modals;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Tower.Basement {
    /// <summary>
    /// Listens to its own modal's lifecycle events. Every public field is set in the inspector;
    /// myModalView and towerFtueStorage are only set at runtime.
    /// </summary>
    public class BasementInventoryModal : LanmeLia, IModalEventListener {

        /// <summary>
        /// Per-item art, serialized. AttachTile finds entries by itemType. The same instance goes
        /// to the tile, which passes it on when it opens the item popup.
        /// </summary>
        [System.Serializable]
        public class InventoryItemDetails {
            public BasementPlayerStorage.InventoryItem itemType;
            public Sprite sprite;
            public Sprite disabledSprite;
            public Sprite glowSprite;
            public Sprite disabledGlowSprite;
        }

        /// <summary>
        /// Set on attach. The close handler calls Finish on it.
        /// </summary>
        protected ModalViewModel myModalView;

        /// <summary>
        /// Stays null until the provider callback registered in Init runs. GetItemLockedStatus
        /// dereferences it for every tile.
        /// </summary>
        protected IFtueStorage towerFtueStorage;

        /// <summary>
        /// An enum value with no matching entry still gets a slot, but that slot stays empty. If
        /// several entries share an itemType, each of them attaches a tile into the same slot.
        /// </summary>
        public InventoryItemDetails[] inventoryItems;

        public Transform gridContainer;

        public Image backgroundRegular;
        public Image backgroundScraps;

        public GameObject scrapsBalanceHolder;

        #region IModalListener implementation

        public void AtModalAttach(ModalChannel.AtModalAttach e) {
            // Must run before any close request, since AtModalClickClose calls Finish on this
            // reference.
            myModalView = e.modalViewModel;
        }

        public void AtModalShow(ModalChannel.AtModalShow e) {
            // Tiles are rebuilt on every show, one set per call.
            Init();
        }

        /// <summary>
        /// Left empty, so a click on the overlay does not close the modal. Only the close button
        /// does.
        /// </summary>
        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) {

        }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e) {
            // Closing starts the hide sequence. Recycle waits for AtModalOutAnimationFinished.
            myModalView.Finish();
        }

        public void AtModalHide(ModalChannel.AtModalHide e) {
        }

        public void AtModalDetach(ModalChannel.AtModalDetach e) {
        }

        public void AtModalEnter(ModalChannel.AtModalEnter e) {
        }

        public void AtModalExit(ModalChannel.AtModalExit e) {
            // Removes the IFtueStorage provider listener added in Init, together with any other
            // listener registered with this object as owner.
            EventBus.Instance.RemoveAllListeners(this);
        }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e) {
        }

        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) {
            // Pooled views are released only after the out animation has finished.
            Recycle();
        }
        #endregion

        /// <summary>
        /// The provider listener is registered first, then one slot and tile per enum value, then
        /// the background and the scraps balance view for the current upgrade style.
        /// </summary>
        private void Init() {
            // Registered before any tile is requested. The callback overwrites towerFtueStorage
            // each time a provider instance arrives.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IFtueStorage>>(this, delegate(StickyChannel.ProviderRequestAsync<IFtueStorage> e) {
                towerFtueStorage = e.instance;
            });

            // Slots are parented to gridContainer one after another, so the enum's declaration
            // order is the grid order.
            foreach (BasementPlayerStorage.InventoryItem itemType in System.Enum.GetValues(typeof(BasementPlayerStorage.InventoryItem))) {
                AttachTile(itemType);
            }

            // Scraps style shows the scraps background and attaches a ScrapsBalance view. Any
            // other style hides both views and attaches nothing.
            if(BasementPlayerStorage.Instance.eventUpgradeStyle == BasementPlayerStorage.UpgradeStyle.Scraps) {
                backgroundScraps.gameObject.SetActive(true);
                backgroundRegular.gameObject.SetActive(false);

                scrapsBalanceHolder.SetActive(true);
                AttachScrapsBalance();
            } else {
                backgroundScraps.gameObject.SetActive(false);
                backgroundRegular.gameObject.SetActive(true);
                scrapsBalanceHolder.SetActive(false);
            }
        }

        /// <summary>
        /// The slot is created even when no details entry matches, which keeps the grid position
        /// for every enum value.
        /// </summary>
        private void AttachTile(BasementPlayerStorage.InventoryItem item) {
            CreateSlot(item);

            for(int i = 0; i < inventoryItems.Length; i++) {
                if(inventoryItems[i].itemType == item) {
                    AttachTilePrefab(inventoryItems[i]);
                }
            }
        }

        /// <summary>
        /// Builds an empty UI object with a Slot whose only label is the same name AttachTilePrefab
        /// targets. Example: Battery gives the label "inventory_item_battery" and the object name
        /// "Battery Container".
        /// </summary>
        private void CreateSlot(BasementPlayerStorage.InventoryItem item) {
            GameObject go = new GameObject();
            go.AddComponent<RectTransform>();
            string slotName = GetSlotName(item);
            go.AddComponent<Slot>().labels = new string[] { slotName };
            go.transform.SetParent(gridContainer);
            // Called after SetParent so that position, scale and rotation are relative to
            // gridContainer.
            GameObjectHelper.ResetLocalPositionScaleRotation(go);
            go.name = item.ToString() + " Container";
        }

        private void AttachTilePrefab(InventoryItemDetails item) {
            // The tile is set up inside the callback, which the slot system invokes with the
            // attached GameObject. The final true is passed through as given.
            EventBus.Instance.Publish(new SlotChannel.AttachPrefab("BasementInventory", "Tile", GetSlotName(item.itemType), delegate (GameObject go) {
                BasementInventoryTile tile = go.GetComponent<BasementInventoryTile>();
                tile.Init();
                tile.SetInventoryItem(item, GetItemLockedStatus(item));
                // A scale of one plus stretching makes the tile fill its slot, whatever transform
                // it had before.
                go.transform.localScale = Vector3.one;
                GameObjectHelper.SetStretched(go);
            }, gridContainer.gameObject, true));
        }

        private void AttachScrapsBalance() {
            // The balance view has its own fixed slot name inside scrapsBalanceHolder, rather than
            // a per-item slot.
            EventBus.Instance.Publish(new SlotChannel.AttachPrefab("BasementInventory", "ScrapsBalance", "basement_scraps_balance_slot", delegate (GameObject go){
                ScrapsBalance sb = go.GetComponent<ScrapsBalance>();
                sb.Init(true);
            }, scrapsBalanceHolder, true));
        }

        private void Recycle() {
            // Collects every IPoolRelease under the grid, including the tiles. Each tile resets
            // itself and returns its GameObject to the pool.
            IPoolRelease[] pooledObjects = gridContainer.GetComponentsInChildren<IPoolRelease>();

            foreach (IPoolRelease po in pooledObjects) {
                po.ReleaseObject();
            }

            // The true argument includes inactive children. This finds balance views even though
            // the holder may have been hidden.
            foreach (ScrapsBalance sb in scrapsBalanceHolder.GetComponentsInChildren<ScrapsBalance>(true)) {
                PoolManager.ReleaseObject(sb.gameObject);
            }
        }

        private string GetSlotName(BasementPlayerStorage.InventoryItem item) {
            // Lower-cases the enum name, so Checkpoint becomes "inventory_item_checkpoint".
            // CreateSlot and AttachTilePrefab must use the same result.
            return "inventory_item_" + item.ToString().ToLower();
        }

        /// <summary>
        /// Each item is Locked until the "basement" tutorial step reaches its threshold: Lamp 1,
        /// PowerLoss 2, Charger 3, Battery 4, Generator 5, Checkpoint 7. Once past that gate, an
        /// item is Disabled or Unlocked depending on storage values. Example: at step 4 with round
        /// below the Battery unlock floor, Battery is Disabled, while Generator and Checkpoint are
        /// still Locked.
        /// </summary>
        private BasementPlayerStorage.InventoryItemStatus GetItemLockedStatus(InventoryItemDetails item) {

            switch (item.itemType) {
                case BasementPlayerStorage.InventoryItem.Lamp:
                    if (towerFtueStorage.GetStepFor("basement") >= 1) {
                        // Only a negative healthPoints value disables the lamp. A value of zero
                        // counts as Unlocked.
                        if (BasementPlayerStorage.Instance.healthPoints < 0) {
                            return BasementPlayerStorage.InventoryItemStatus.Disabled;
                        } else {
                            return BasementPlayerStorage.InventoryItemStatus.Unlocked;
                        }
                    } else {
                        return BasementPlayerStorage.InventoryItemStatus.Locked;
                    }

                case BasementPlayerStorage.InventoryItem.Battery:
                    if (towerFtueStorage.GetStepFor("basement") >= 4) {
                        int value = BasementPlayerStorage.Instance.round;

                        // Uses the same unlock floor that the tile shows in its "unlocks at floor"
                        // text.
                        if (value < BasementPlayerStorage.Instance.GetFloorUnlockForItem(BasementPlayerStorage.InventoryItem.Battery)) {
                            return BasementPlayerStorage.InventoryItemStatus.Disabled;
                        } else {
                            return BasementPlayerStorage.InventoryItemStatus.Unlocked;
                        }
                    } else {
                        return BasementPlayerStorage.InventoryItemStatus.Locked;
                    }

                case BasementPlayerStorage.InventoryItem.Generator:
                    if (towerFtueStorage.GetStepFor("basement") >= 5) {
                        // Disabled only when the part count is exactly zero.
                        if (BasementPlayerStorage.Instance.generatorParts == 0) {
                            return BasementPlayerStorage.InventoryItemStatus.Disabled;
                        } else {
                            return BasementPlayerStorage.InventoryItemStatus.Unlocked;
                        }
                    } else {
                        return BasementPlayerStorage.InventoryItemStatus.Locked;
                    }

                case BasementPlayerStorage.InventoryItem.Charger:
                    if (towerFtueStorage.GetStepFor("basement") >= 3) {
                        int value = BasementPlayerStorage.Instance.round;

                        // Two separate conditions can disable the charger: a round below its
                        // unlock floor, or chargerUnlocked being false.
                        if (value < BasementPlayerStorage.Instance.GetFloorUnlockForItem(BasementPlayerStorage.InventoryItem.Charger)) {
                            return BasementPlayerStorage.InventoryItemStatus.Disabled;
                        }
                        else if (BasementPlayerStorage.Instance.chargerUnlocked == false) {
                            return BasementPlayerStorage.InventoryItemStatus.Disabled;
                        } else {
                            return BasementPlayerStorage.InventoryItemStatus.Unlocked;
                        }
                    } else {
                        return BasementPlayerStorage.InventoryItemStatus.Locked;
                    }

                case BasementPlayerStorage.InventoryItem.PowerLoss:
                    // Power loss and checkpoint have no Disabled state. They only change from
                    // Locked to Unlocked.
                    if (towerFtueStorage.GetStepFor("basement") >= 2) {
                        return BasementPlayerStorage.InventoryItemStatus.Unlocked;
                    } else {
                        return BasementPlayerStorage.InventoryItemStatus.Locked;
                    }

                case BasementPlayerStorage.InventoryItem.Checkpoint:
                    if (towerFtueStorage.GetStepFor("basement") >= 7) {
                        return BasementPlayerStorage.InventoryItemStatus.Unlocked;
                    } else {
                        return BasementPlayerStorage.InventoryItemStatus.Locked;
                    }

                default:
                    // Reached by any enum value that has no case here, which stops the whole tile
                    // setup for that item.
                    throw new UnityException("Unknown InventoryItem " + item.ToString());
            }
        }
    }
}
