/*
 * View model for the extended menu modal. Init hides both input blockers and wires five buttons.
 * Each button goes through a throttled callback that publishes a navigation request to open a
 * modal screen. Init also asks for a collection button prefab to be attached into a slot, and
 * subscribes to events that toggle the blockers or close the menu. RemoveListeners removes the
 * event bus subscriptions, but not the button onClick listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Jalbelio.Base;
using static Jalbelio.Events.FacebookChannel;
using Jalbelio.Events;
using static Jalbelio.Events.MenuChannel;
using Jalbelio.Navigation;
using static Jalbelio.Navigation.Manager;
using AlraVex;

namespace Jalbelio.Tower.Menu
{
    public class ExtendedMenuViewModel : LanmeLia
    {
        public GameObject inputBlockerWithLoading;
        public GameObject inputBlocker;
        public Button leaderboardButton;
        public Button myStatsButton;
        public Button ftueButton;
        public Button sendUsFeedbackButton;
        public Button settingsButton;

        /// <summary>
        /// Set by Init; a close event arriving while it is null is ignored.
        /// </summary>
        private ExtendedMenuModal menuModal;
        private ThrottleCallback ldbBtnClick;
        private ThrottleCallback myStatsBtnClick;
        private ThrottleCallback ftueBtnClick;
        private ThrottleCallback sendUsFeedbackBtnClick;
        private ThrottleCallback settingsBtnClick;
        static SlotChannel.CustomModalSetup bso;

        public void Init(ExtendedMenuModal menuModal)
        {
            this.menuModal = menuModal;
            // Both blockers start hidden each time Init runs, whatever state the prefab had.
            inputBlocker.SetActive(false);
            inputBlockerWithLoading.SetActive(false);
            InitButtonClicks();
            AttachCollectionModalButton();
            AttachListeners();
        }

        void AttachListeners()
        {
            EventBus.Instance.AddListener<SetMenuInputBlocker>(this, AtSetMenuInputBlocker);
            EventBus.Instance.AddListener<CloseMenuModal>(this, AtCloseMenuModal);
        }

        void AtSetMenuInputBlocker(SetMenuInputBlocker ev)
        {
            // Only the blocker chosen by the flag changes; e.g. withLoadingAnimation true and
            // blockerEnabled false hides the loading blocker and leaves the plain one untouched.
            if (ev.withLoadingAnimation)
            {
                inputBlockerWithLoading.SetActive(ev.blockerEnabled);
            }
            else
            {
                inputBlocker.SetActive(ev.blockerEnabled);
            }
        }

        void AtCloseMenuModal(CloseMenuModal ev)
        {
            if (menuModal != null)
            {
                menuModal.Finish();
            }
        }

        void InitButtonClicks()
        {
            // Clicks go through a ThrottleCallback with its own key instead of opening directly;
            // repeated-click handling is left to ThrottleCallback.
            ldbBtnClick = new ThrottleCallback(() => OpenLeaderboard(), "menuLdbButtonClick");
            leaderboardButton.onClick.AddListener(() => { ldbBtnClick.Trigger(); });

            myStatsBtnClick = new ThrottleCallback(() => OpenMyStats(), "menuMyStatsButtonClick");
            myStatsButton.onClick.AddListener(() => { myStatsBtnClick.Trigger(); });

            ftueBtnClick = new ThrottleCallback(() => OpenFTUE(), "profileMenuFTUEButtonClick");
            ftueButton.onClick.AddListener(() => { ftueBtnClick.Trigger(); });

            sendUsFeedbackBtnClick = new ThrottleCallback(() => OpenSendUsFeedback(), "menuSendUsFeedbackButtonClick");
            sendUsFeedbackButton.onClick.AddListener(() => { sendUsFeedbackBtnClick.Trigger(); });

            settingsBtnClick = new ThrottleCallback(() => OpenSettings(), "menuSettingsButtonClick");
            settingsButton.onClick.AddListener(() => { settingsBtnClick.Trigger(); });
        }

        void AttachCollectionModalButton()
        {
            // The callback initializes the CollectionModalButton found under the attached object,
            // so the prefab must contain one or Init is called on null.
            EventBus.Instance.Publish(new SlotChannel.AttachPrefab("MenuModal", "CollectionButton", "slot_collection_button", go =>
            {
                var collectionButton = go.GetComponentInChildren<CollectionModalButton>();
                collectionButton.Init();
            }, gameObject, false));
        }

        void OpenLeaderboard()
        {
            // Leaderboard, FTUE and settings pass true as the second Open argument; my stats and
            // feedback use the default.
            EventBus.Instance.Publish(new NavigationChannel.Open(new TowerNavigationChannel.TowerLeaderboardScreen(ScreenType.Modal), true));
        }

        void OpenMyStats()
        {
            EventBus.Instance.Publish(new NavigationChannel.Open(new SinglePlayerNavigationChannel.MyStatsScreen(ScreenType.Modal)));
        }

        void OpenFTUE()
        {
            EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.FTUEScreen(ScreenType.Modal), true));
        }

        void OpenSendUsFeedback()
        {
            EventBus.Instance.Publish(new NavigationChannel.Open(new SinglePlayerNavigationChannel.SendUsFeedbackScreen(ScreenType.Modal)));
        }

        void OpenSettings()
        {
            EventBus.Instance.Publish(new NavigationChannel.Open(new TowerNavigationChannel.ExtendedSettingsScreen(ScreenType.Modal), true));
        }

        public void OnInputBlockerClicked()
        {
            // Only publishes the click; how the menu reacts is up to the event's subscribers.
            EventBus.Instance.Publish(new MenuInputBlockerClicked());
        }

        public void RemoveListeners()
        {
            // Button onClick listeners added in InitButtonClicks stay attached.
            EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
