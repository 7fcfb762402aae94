/*
 * Manages the item held in one tower slot. It spawns pooled item prefabs into itemSlot, paints
 * them with the blueprint palette, picks a skin, swaps items directly or through a timed unlock
 * animation, and returns them to the pool. Init must run first, since AddListeners reads the level
 * module that Init stores; AddListeners runs after each new item is placed, so the item's click
 * handler can be found. RecycleItem clears busListenersAdded and removes every bus listener of
 * this object. Container items in ground or above-ground slots can open an info popup, which
 * closes after three seconds, on a furniture tap, or when the game stops.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.TelvoZo;
using UnityEngine;

namespace Jalbelio.Tower
{
    public class TowerItemContainer : LanmeLia
    {
        public TowerContainerSlot itemSlot;

        private TowerLevelMHModuleMaster levelModuleMaster;
        private TowerItemClickHandler clickHandler;
        private Sequence popupTimer;
        private TowerItemPopup popup;
        /// <summary>
        /// The slot's candidate item objects, passed unchanged to the popup.
        /// </summary>
        private List<GameObject> allItemsForSlot;
        
        /// <summary>
        /// Keeps the three bus subscriptions from being added twice; RecycleItem resets it.
        /// </summary>
        private bool busListenersAdded;
        /// <summary>
        /// Set 1.7 seconds after StartGame and cleared on BeforeStopGame; the popup opens only
        /// while this is true.
        /// </summary>
        private bool isGameRunning;

        public void Init(string[] labels, Container slot, List<GameObject> allItemsForSlot)
        {
            itemSlot.labels = labels;
            itemSlot._slot = slot;
            
            this.allItemsForSlot = allItemsForSlot;
            this.levelModuleMaster = GetMHModule<TowerLevelMHModuleMaster>();
        }

        public void AddListeners()
        {
            if (!busListenersAdded)
            {
                busListenersAdded = true;
                EventBus.Instance.AddListener<TowerChannel.FurnitureTapped>(this, AtFurnitureTapped);
                EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
                EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
            }
            
            // add new item popup
            bool isItemInfoPopupEnabled = levelModuleMaster != null && levelModuleMaster.item_info_popup_enabled.AsBool;
            if (isItemInfoPopupEnabled)
            {
                clickHandler = gameObject.GetComponentInChildren<TowerItemClickHandler>(); // may not be found depending on the item prefab
                if (clickHandler != null)
                {
                    // Only with the popup flag on does a click open the popup.
                    // TowerItemClickHandler then skips FurnitureTapped and leaves it to
                    // OpenItemPopup.
                    clickHandler.OnClick.AddListener(OpenItemPopup);
                }
            }
        }

        public TowerContainerInsertable GetTowerContainerInsertable()
        {
            // GetComponentInChildren skips inactive objects by default, so an item that has been
            // hidden is not returned.
            TowerContainerInsertable itemInsertable = itemSlot.GetComponentInChildren<TowerContainerInsertable>();

            return itemInsertable;
        }

        public void FillColor(TowerColorPalette blueprintPalette)
        {
            // Expects an item to be present in the slot.
            TowerContainerInsertable itemInsertable = GetTowerContainerInsertable();
            TowerColorPalletBrush[] tileBrushes = itemInsertable.gameObject.GetComponentsInChildren<TowerColorPalletBrush>();

            foreach (TowerColorPalletBrush brush in tileBrushes)
            {
                brush.Apply(blueprintPalette);
            }
        }
        
        public void MarkSpecialItemAsShown(int towerSeed, int floorNumber)
        {
            TowerContainerInsertable itemInsertable = GetTowerContainerInsertable();
            if (itemInsertable != null)
            {
                // The shown event is published only when the item carries an ITowerItemValidator.
                ITowerItemValidator validator = itemInsertable.GetComponent<ITowerItemValidator>();
                if (validator != null) 
                {
                    EventBus.Instance.Publish(new TowerChannel.TowerSpecialItemShown(validator.GetItemType(), towerSeed, floorNumber));
                }
            }
        }
        
        /// <summary>
        /// Spawns the prefab from the pool, places it under itemSlot, paints it and picks its skin.
        /// It returns the new object but does not register the bus listeners.
        /// </summary>
        private GameObject AddNewItemInSlot(TowerItem newItemPrefab, TowerColorPalette blueprintPalette, TowerManagerOffice towerManagerOffice, Action<TowerContainerInsertable> itemClick)
        {
            // spawn new item
            var copy = PoolManager.SpawnObject(newItemPrefab.gameObject);
            
            // Reset position and additional references
            copy.transform.SetParent(itemSlot.transform);
            GameObjectHelper.ResetLocalPositionScaleRotation(copy);
            GameObjectHelper.ResetAnchoredPositionIfStretched(copy);
            GameObjectHelper.CopyRectTransform(gameObject, copy);
            
            TowerContainerInsertable copyContainerInsertable = copy.GetComponent<TowerContainerInsertable>();

            // itemClick is wired only in debug builds, and it receives the new item's insertable.
            if (Debug.isDebugBuild && itemClick != null)
            {
                var clickHandler = copy.GetComponent<TowerItemClickHandler>();

                if (clickHandler != null)
                {
                    clickHandler.OnClick.AddListener(() =>
                    {
                        itemClick(copyContainerInsertable);
                    });
                }
            }

            TowerColorPalletBrush[] tile_brushes = copy.GetComponentsInChildren<TowerColorPalletBrush>();
            foreach (TowerColorPalletBrush brush in tile_brushes)
            {
                brush.Apply(blueprintPalette);
            }

            if (copyContainerInsertable != null)
            {
                // The new copy is passed explicitly so that FillSkin skins it rather than whatever
                // the slot lookup would return.
                FillSkin(towerManagerOffice, copyContainerInsertable);
            }

            return copy;
        }

        public void DoReplace(TowerItem newItemPrefab, TowerColorPalette blueprintPalette, TowerManagerOffice towerManagerOffice, Action<TowerContainerInsertable> itemClick)
        {
            TowerContainerInsertable currentContainerInsertable = GetTowerContainerInsertable();
            if (currentContainerInsertable != null)
            {
                // Hiding the old item first keeps the two from showing at once and makes later
                // slot lookups return the new item; for the same reason, the old item is recycled
                // by reference.
                currentContainerInsertable.gameObject.SetActive(false);
            }

            AddNewItemInSlot(newItemPrefab, blueprintPalette, towerManagerOffice, itemClick);

            if (currentContainerInsertable != null)
            {
                RecycleItem(currentContainerInsertable);
            }
            
            // RecycleItem removed the listeners, so they are registered again for the new item.
            AddListeners();
        }

        // =========================
        // MARK: - Public methods
        // =========================

        public void DoUnlockAnimation(TowerContainerSlot slot, TowerItem newItemPrefab, TowerColorPalette blueprintPalette, TowerManagerOffice towerManagerOffice, Action animationComplete, Action<TowerContainerInsertable> itemClick)
        {
            // Captured before the new copy is added; the copy starts inactive, so this lookup
            // returns the old item.
            TowerContainerInsertable currentItemRef = GetTowerContainerInsertable();
            
            // add new item and make it invisible
            GameObject copy = AddNewItemInSlot(newItemPrefab, blueprintPalette, towerManagerOffice, itemClick);
            copy.SetActive(false);

            // When the manager has no animation for this slot, the swap happens at once and
            // animationComplete runs before this method returns.
            bool hasAnimation = towerManagerOffice.unlockingAnimationsManager.AddAnimation(slot.transform, slot._slot, null);

            if (!hasAnimation)
            {
                // recycle the old item
                if (currentItemRef != null)
                {
                    RecycleItem(currentItemRef);
                }

                copy.SetActive(true);
                AddListeners();

                if (animationComplete != null)
                {
                    animationComplete();
                }
                return;
            }

            // animation sequence
            var seq = DOTween.Sequence();
            // Timeline: highlight at 0 s, bounce at 1.1 s and the slot unlock animation at 1.4 s.
            // At 1.7 s the old item is recycled and the new one shown, after which
            // animationComplete runs.
            seq.AppendCallback(() =>
            {
                // make the old item sparkle
                if (currentItemRef != null)
                {
                    AnimationHelper.StartAllAnimationsInChildren(currentItemRef.gameObject, "HIGHLIGHT");
                }
            });
            seq.AppendInterval(1.1f);
            seq.AppendCallback(() =>
            {
                // make the old item bubble
                if (currentItemRef != null)
                {
                    AnimationHelper.StartAllAnimationsInChildren(currentItemRef.gameObject, "Bounce");
                }
            });
            seq.AppendInterval(.3f);
            seq.AppendCallback(() =>
            {
                // make the new item unlock (and perform slot unlock logic)
                towerManagerOffice.unlockingAnimationsManager.StartAnimation(slot._slot);
            });
            seq.AppendInterval(.3f);
            seq.AppendCallback(() =>
            {
                // recycle the old item
                if (currentItemRef != null)
                {
                    RecycleItem(currentItemRef);
                }

                // Ends in the same state as the branch without animation.
                copy.SetActive(true);
                AddListeners();

                if (animationComplete != null)
                {
                    animationComplete();
                }
            });
            seq.Play();
        }
        
        public void FillSkin(TowerManagerOffice towerManagerOffice, TowerContainerInsertable itemInsertable = null)
        {
            // First, check if this add is supposed to have a different texture
            TowerItem.SkinType alternative = towerManagerOffice.skinManager.GetAlternateTowerItemsSkin();

            // For Alternate skins only, we also check the chance it will happen
            int chance = 100;
            // Chance stays 100 for Default, so the Default skin is applied without a roll.
            if (alternative != TowerItem.SkinType.Default)
            {
                // Gets Alternate skins chance
                chance = towerManagerOffice.skinManager.GetAlternateTowerItemsSkinChance();
            }
            
            if (itemInsertable == null)
            {
                itemInsertable = GetTowerContainerInsertable();
            }
            if (itemInsertable != null)
            {
                // Expects a TowerItem on the same object as the insertable.
                TowerItem itemInsertableTowerItem = itemInsertable.GetComponent<TowerItem>();
                if (chance == 100) // this includes Default skin
                {
                    ApplySkin(itemInsertableTowerItem, alternative);
                }
                else
                {
                    // Range's integer overload excludes its upper bound, so roll runs from 1 to
                    // 99. With chance 30, rolls 1 to 30 (30 of the 99 values) apply the alternate
                    // skin and the rest apply Default.
                    int roll = UnityEngine.Random.Range(1, 100);
                    if (roll <= chance)
                    {
                        ApplySkin(itemInsertableTowerItem, alternative);
                    }
                    else
                    {
                        ApplySkin(itemInsertableTowerItem, TowerItem.SkinType.Default);
                    }
                }
            }
        }

        private void ApplySkin(TowerItem towerItem, TowerItem.SkinType skin)
        {
            towerItem.ApplySkin(skin);
        }

        public void RecycleItem(TowerContainerInsertable item = null)
        {
            // Set size delta to zero AT START of the recycle
            itemSlot.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            
            // Removes every bus subscription of this object, so AddListeners must run again for
            // the next item.
            busListenersAdded = false;
            EventBus.Instance.RemoveAllListeners(this);
            
            if (item == null)
            {
                // recycle the super slow way
                item = GetTowerContainerInsertable();
            }
            
            if (popup != null && popupTimer != null)
            {
                // Kill(true) completes the timer first, so its OnComplete releases the popup and
                // clears both fields.
                popupTimer.Kill(true);
            }
            if (clickHandler != null)
            {
                // Drops the popup opener and any other listeners from the click handler found by
                // AddListeners.
                clickHandler.OnClick.RemoveAllListeners();
            }
            
            if (item != null)
            {
                // Cleanup wallpaper if applicable
                TowerWallpaperItem wallpaper = item.GetComponent<TowerWallpaperItem>();
                if (wallpaper != null)
                {
                    wallpaper.Reset();
                }
                
                TowerItem itemTowerItem = item.GetComponent<TowerItem>();
                // Destroys the tile clones and restores the layer positions before pooling;
                // enabled is set back to true, so the component is on when the object is spawned
                // again.
                itemTowerItem.Recycle();
                itemTowerItem.enabled = true;

                PoolManager.ReleaseObject(item.gameObject);
            }
        }
        
        private void OpenItemPopup()
        {
            // Taps are ignored until 1.7 seconds after StartGame and after BeforeStopGame.
            if (!isGameRunning)
            {
                return;
            }
            
            if (popup != null && popupTimer != null)
            {
                // A second tap while the popup is open closes it through the timer's completion
                // and opens nothing new.
                popupTimer.Kill(true);
                return;
            }
            
            // Item Container
            var towerItem = gameObject.GetComponentInChildren<TowerItem>();
            if (towerItem == null)
            {
                return;
            }
            
            // Items which is not container
            if (towerItem != null && !towerItem.itemId.ToLower().Contains("container"))
            {
                EventBus.Instance.Publish(new TowerChannel.FurnitureTapped());
                return;
            }
            
            // Items inside containers
            TowerContainerSlot towerContainerSlot = transform.parent.GetComponent<TowerContainerSlot>();
            if (towerContainerSlot == null)
            {
                return;
            }

            var layoutSection = transform.parent.GetComponentInParent<TowerLayout>();
            var modalSection = layoutSection != null ? layoutSection.transform.parent.GetComponentInParent<TowerModal>() : null;
            // A popup needs a TowerLayout above the slot and a TowerModal above that layout.
            if (layoutSection == null || modalSection == null)
            {
                return;
            }

            // ItemInfo is only implemented for containers inside Ground/Above Ground container
            Container container = towerContainerSlot._slot;
            if (TowerConstants.IsGroundContainer(container) || TowerConstants.IsAboveGroundContainer(container))
            {
                var go = PoolManager.SpawnObject(ResourceLoader.LoadPrefab(
                    "TowerModal", 
                    "ItemPopup"));
                
                if (go != null)
                {
                    // scripting references
                    popup = go.GetComponent<TowerItemPopup>();
                    popup.Init(
                        towerItem, 
                        container, 
                        layoutSection, 
                        this, 
                        allItemsForSlot);
                    
                    // 0th attaching for item's BestView position calculation
                    go.transform.parent = towerItem.transform;
                    go.name = "popup_" + towerItem.itemId;
                    GameObjectHelper.ResetLocalPositionScaleRotation(go);
                    
                    // UpdateUI runs while the popup is still parented to the item; only afterwards
                    // is it moved under the modal.
                    popup.UpdateUI();
                    
                    // 1st attaching for visibility
                    go.transform.parent = modalSection.transform;
                    go.transform.SetAsLastSibling();
                    
                    // Published before StartPopupTimer, while popupTimer is still null, so this
                    // container's own AtFurnitureTapped leaves the new popup open while other
                    // containers close theirs.
                    EventBus.Instance.Publish(new TowerChannel.FurnitureTapped());
                    
                    StartPopupTimer();
                }
            }
        }
        
        /// <summary>
        /// Gives each popup a three-second lifetime.
        /// </summary>
        private void StartPopupTimer()
        {
            popupTimer = DOTween.Sequence();
            popupTimer.AppendInterval(3f);
            popupTimer.OnComplete(() =>
            {
                // Clearing both fields restores the no-popup state that every popup check tests.
                PoolManager.ReleaseObject(popup.gameObject);
                popupTimer = null;
                popup = null;
            });
            popupTimer.Play();
        }
        
        private void AtFurnitureTapped(TowerChannel.FurnitureTapped e)
        {
            // Any FurnitureTapped event, from this item or another, closes an open popup.
            if (popup != null && popupTimer != null)
            {
                popupTimer.Kill(true);
            }
        }
        
        private void AtStartGame(GameChannel.StartGame e)
        {
            // Until this delay ends, OpenItemPopup refuses to open.
            var seq = DOTween.Sequence();
            seq.AppendInterval(1.7f);
            seq.AppendCallback(() =>
            {
                isGameRunning = true;
            });
            seq.Play();
        }
        
        private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {
            isGameRunning = false;
            
            if (popup != null && popupTimer != null)
            {
                popupTimer.Kill(true);
            }
        }
    }
}
