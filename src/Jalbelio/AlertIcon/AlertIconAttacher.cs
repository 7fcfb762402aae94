/*
 * Shows one alert icon in a slot for whichever welcome offer is available, and prefers the welcome
 * gift over the welcome package. The manager instances arrive through sticky provider events. Game
 * start, Magic currency, paying-status and gift-claim events all lead to CheckActiveAlerts, which
 * either requests a prefab attach or removes the current icon. The attach is asynchronous: the
 * requested type is stored in lastAttachedType and applied when AttachPrefabCallback receives the
 * created object. Board events are subscribed once per game through the bus handed over at game
 * start, and dropped before the game stops.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.Navigation;
using Jalbelio.Shops;
using Jalbelio.Shops.Gift;
using Jalbelio.Tower;
using UnityEngine;

namespace Jalbelio.AlertIcon
{
    public class AlertIconAttacher : LanmeLia
    {
        /// <summary>
        /// Feature, prefab and slot identifiers for the SlotChannel events. The detach uses the
        /// same slotName and container as the attach, so it targets the slot that the attach
        /// filled.
        /// </summary>
        private const string featureSlug = "AlertIcon";

        private const string defaultPrefabSlug = "Default";

        private const string slotName = "alert_icon_slot";

        public GameObject alertIconContainer;

        private WelcomeGiftManager welcomeGiftManager;
        private WelcomePackageManager welcomePackageManager;

        /// <summary>
        /// Icon currently in the slot, or null. The null checks on it guard every interactable
        /// change and make RemoveExistingIcon do nothing when no icon is attached.
        /// </summary>
        private AlertIconView currentIcon;

        /// <summary>
        /// Carries the requested type across the asynchronous attach, because the callback receives
        /// only the GameObject.
        /// </summary>
        private AlertIconType lastAttachedType;

        /// <summary>
        /// Per-game bus taken from StartGame. It stays null until the first game starts, which
        /// RemoveBoardListeners checks for.
        /// </summary>
        private IEventBus boardBus;

        public enum AlertIconType
        {
            WelcomeGift,
            WelcomPackage
        }

        private void Start()
        {
            AddListeners();
        }

        private void AddListeners()
        {
            // Until these handlers have run, the managers stay null and both availability checks
            // report their offers as unavailable.
            EventBus.Instance.AddListener(this, (StickyChannel.ProviderRequestAsync<WelcomeGiftManager> e) =>
            {
                welcomeGiftManager = e.instance;
            });

            EventBus.Instance.AddListener(this, (StickyChannel.ProviderRequestAsync<WelcomePackageManager> e) =>
            {
                welcomePackageManager = e.instance;
            });

            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);

            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);

            EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);

            EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic>>(this, AtMagicUpdated);

            EventBus.Instance.AddListener<PlayerPropertiesChannel.PayingStatusPropertyUpdate>(this, AtPayingStatusUpdated);

            EventBus.Instance.AddListener<ShopChannel.GiftModalClaimed>(this, AtGiftModalClaimed);
        }

        private void AddBoardListeners()
        {
            boardBus.AddListener(this, (BoardChannel.AutoWin e) =>
            {
                AtAutoWin(e);
            });
        }

        /// <summary>
        /// Checks alerts first, then stores the new board bus and subscribes to AutoWin on it for
        /// this game.
        /// </summary>
        private void AtStartGame(GameChannel.StartGame e)
        {
            CheckActiveAlerts();
            boardBus = e.boardBus;
            AddBoardListeners();
        }

        /// <summary>
        /// An auto-win only stops clicks on the icon and leaves it attached. The icon is removed at
        /// StopGame, or when no offer is valid at the next check.
        /// </summary>
        private void AtAutoWin(BoardChannel.AutoWin e)
        {
            if (currentIcon != null)
            {
                currentIcon.interactable = false;
            }
        }

        /// <summary>
        /// Locks the icon and leaves the ending game's board bus before the game stops, so this
        /// object no longer reacts to that board's events.
        /// </summary>
        private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {
            if (currentIcon != null)
            {
                currentIcon.interactable = false;
            }

            RemoveBoardListeners();
        }

        private void AtStopGame(GameChannel.StopGame e)
        {
            RemoveExistingIcon();
        }

        /// <summary>
        /// Magic currency updates and paying-status updates both re-run the full alert check.
        /// </summary>
        private void AtMagicUpdated(CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic> e)
        {
            CheckActiveAlerts();
        }

        private void AtPayingStatusUpdated(PlayerPropertiesChannel.PayingStatusPropertyUpdate e)
        {
            CheckActiveAlerts();
        }

        /// <summary>
        /// Only claims of the welcome gift type trigger a re-check; claims of other gift types are
        /// ignored.
        /// </summary>
        private void AtGiftModalClaimed(ShopChannel.GiftModalClaimed e)
        {
            if (e.giftType == GiftModal.GiftType.Welcome)
            {
                CheckActiveAlerts();
            }
        }

        /// <summary>
        /// Applies a priority order: a valid gift wins, the package is checked only when the gift
        /// is unavailable, and when neither is available any shown icon is removed. For example,
        /// when both managers are valid, the gift icon is requested and the package check is never
        /// reached.
        /// </summary>
        private void CheckActiveAlerts()
        {
            if (WelcomeGiftAvailable())
            {
                AttachAlertIcon(AlertIconType.WelcomeGift);
                return;
            }

            if (WelcomePackageAvailable())
            {
                AttachAlertIcon(AlertIconType.WelcomPackage);
                return;
            }

            RemoveExistingIcon();
        }

        private bool WelcomeGiftAvailable()
        {
            return welcomeGiftManager != null && welcomeGiftManager.IsValid();
        }

        private bool WelcomePackageAvailable()
        {
            return welcomePackageManager != null && welcomePackageManager.IsValid(false);
        }

        /// <summary>
        /// Always requests the default prefab. The type reaches the icon only through SetType in
        /// the callback.
        /// </summary>
        private void AttachAlertIcon(AlertIconType type)
        {
            string prefabSlug = defaultPrefabSlug;

            lastAttachedType = type;

            EventBus.Instance.Publish(new SlotChannel.AttachPrefab(featureSlug, prefabSlug, slotName, AttachPrefabCallback, alertIconContainer));
        }

        /// <summary>
        /// Runs once the slot system has created the prefab. It wires the view to this attacher,
        /// enables it and tells the matching manager that its icon was shown. A prefab without
        /// AlertIconView throws here, before currentIcon changes.
        /// </summary>
        private void AttachPrefabCallback(GameObject go)
        {
            AlertIconView alertIconView = go.GetComponent<AlertIconView>();

            if (alertIconView == null)
            {
                throw new UnityException("Missing AlertIconView component from prefab!");
            }

            currentIcon = alertIconView;
            currentIcon.SetType(lastAttachedType);
            currentIcon.clickCallback.AddListener(AlertIconClickCallback);
            currentIcon.interactable = true;

            // Each manager used here was non-null when CheckActiveAlerts chose this type.
            switch (lastAttachedType)
            {
                case AlertIconType.WelcomeGift:
                    welcomeGiftManager.AlertIconShown();
                    break;
                case AlertIconType.WelcomPackage:
                    welcomePackageManager.AlertIconShown();
                    break;
                default:
                    throw new UnityException(lastAttachedType + " AlertIconType not implemented!");
            }
        }

        /// <summary>
        /// Called by the view with its stored type. The gift screen is opened with the icon
        /// recorded as its source. For the package, a navigation result of not opened removes the
        /// icon.
        /// </summary>
        private void AlertIconClickCallback(AlertIconType type)
        {
            switch (type)
            {
                case AlertIconType.WelcomeGift:
                    EventBus.Instance.Publish(new NavigationChannel.Open(new AlraVex.DrabeLia.WelcomeGiftScreen(Manager.ScreenType.Modal, ShopChannel.WelcomeGiftModalOpened.Source.Icon)));
                    break;
                case AlertIconType.WelcomPackage:
                    EventBus.Instance.Publish(new NavigationChannel.Open(new TowerNavigationChannel.WelcomePackageScreen(Manager.ScreenType.Modal), null, (bool opened) =>
                    {
                        if (!opened)
                        {
                            RemoveExistingIcon();
                        }
                    }));
                    break;
                default:
                    throw new UnityException(type + " AlertIconType not implemented!");
            }
        }

        private void RemoveListeners()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }

        private void RemoveBoardListeners()
        {
            if (boardBus != null)
            {
                boardBus.RemoveAllListeners(this);
            }
        }

        /// <summary>
        /// Clears the view's click listeners before detaching the slot, then drops the reference so
        /// that repeated calls do nothing.
        /// </summary>
        private void RemoveExistingIcon()
        {
            if (currentIcon != null)
            {
                currentIcon.ReleaseObject();
                EventBus.Instance.Publish(new SlotChannel.DetachPrefab(slotName, alertIconContainer));
                currentIcon = null;
            }
        }

        /// <summary>
        /// Removes only the global bus listeners here; the board bus listeners are removed in
        /// AtBeforeStopGame.
        /// </summary>
        private void OnDestroy()
        {
            RemoveListeners();
        }
    }
}
