/*
 * Turns pointer clicks on a tower item into tower events through a throttled callback, and also
 * invokes the OnClick UnityEvent on every click. Items in a Wallpaper or Walls slot only announce
 * a background tap. Other items publish FurnitureTapped unless the level's item info popup flag is
 * on, in which case a container subscribed to OnClick handles the popup. Basement action items
 * also open the basement transition modal when the basement module, player storage and transition
 * state all allow it.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Navigation;
using Jalbelio.Tower.Basement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Jalbelio.Tower
{
    public class TowerItemClickHandler : LanmeLia, IPointerClickHandler
    {
        /// <summary>
        /// Turns on the basement transition check for clicks on this item.
        /// </summary>
        public bool isBasementActionItem = false;

        private ThrottleCallback buttonClick;
        private TowerContainerInsertable towerInsertable;
        private BasementPlayerStorage basementPlayerStorage;
        private BasementTransitionManager transitionManager;
        private TowerLevelMHModuleMaster levelModuleMaster;

        /// <summary>
        /// Fired on every click, with no throttling; TowerItemContainer adds its popup opener here,
        /// and also its debug item click in debug builds.
        /// </summary>
        public UnityEngine.Events.UnityEvent OnClick;

        private void Start()
        {
            towerInsertable = GetComponent<TowerContainerInsertable>();
            levelModuleMaster = GetMHModule<TowerLevelMHModuleMaster>();

            // The callback is only created in Start, so clicks before Start reach OnClick alone.
            buttonClick = new ThrottleCallback(() =>
            {
                if (IsBackground())
                {
                    // If it's background, do NOT show popup
                    // We'll call this event to close any opened popup
                    EventBus.Instance.Publish(new TowerChannel.BackgroundTapped());
                    return;
                }
                
                bool isItemInfoPopupEnabled = levelModuleMaster != null && levelModuleMaster.item_info_popup_enabled.AsBool;
                if (!isItemInfoPopupEnabled) // this channel will open Item Info Popup via UI Blocks
                {
                    EventBus.Instance.Publish(new TowerChannel.FurnitureTapped());
                }

                // The modal opens only when this flag is set and every check in
                // IsBasementActionValid passes.
                if (isBasementActionItem && IsBasementActionValid())
                {
                    EventBus.Instance.Publish(new Navigation.NavigationChannel.Open(new BasementNavigationChannel.TransitionPopup(Navigation.Manager.ScreenType.Modal), true));
                }
            }, "FurnitureTapped");
            buttonClick.throttleTime = 1;
        }

        public void OnPointerClick(PointerEventData data)
        {
            if (buttonClick != null)
            {
                buttonClick.Trigger();
            }
            
            if (OnClick != null)
            {
                OnClick.Invoke();
            }
        }

        private bool IsBasementActionValid()
        {
            // Three checks must all pass: the module exists and is enabled, the storage instance
            // is active, and the transition to the basement is complete. The singletons are
            // fetched again on each click.
            BasementMHModule basementModule = GetMHModule<BasementMHModule>();

            if (basementModule == null || !basementModule.enabled.AsBool)
            {
                return false;
            }

            basementPlayerStorage = BasementPlayerStorage.Instance;
            transitionManager = BasementTransitionManager.Instance;
            
            if (basementPlayerStorage == null || !basementPlayerStorage.IsActive() ||
                transitionManager == null || !transitionManager.IsTransitionToBasementComplete())
            {
                return false;
            }

            return true;
        }

        private bool IsBackground()
        {
            // Without a TowerContainerInsertable the item is never treated as background.
            if (towerInsertable != null)
            {
                // Any slot holding a Wallpaper or Walls container marks the item as background
                foreach (var con in towerInsertable.slots)
                {
                    if (con == Container.Wallpaper || con == Container.Walls)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
