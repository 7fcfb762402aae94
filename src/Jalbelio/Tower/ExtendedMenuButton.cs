/*
 * Controls the tower's extended-menu button: opening the menu, the achievements FTUE highlight,
 * and a notification animation for dashboard events. FTUE storage and the events manager arrive
 * through provider events, and bus events start or stop the highlight. The FTUE highlight outranks
 * the event animation, which is stopped or suppressed while the highlight plays. Init must run
 * before the other methods, because it finds the button and builds the throttled click.
 * ReleaseObject, also run from OnDestroy, removes the listeners from both the global bus and the
 * board bus.
 */
using DG.Tweening;
using Jalbelio.Achievements;
using Jalbelio.Analytics;
using Jalbelio.Base;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.FTUE;
using Jalbelio.Framework.FTUE;
using Jalbelio.Navigation;
using Jalbelio.Tower;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Tower {
    public class ExtendedMenuButton : LanmeLia, IPoolRelease, IButtonInteractableState {

		public GameObject eventNotificationIconHolder;

		IEventBus boardBus;

		private IFtueStorage ftueStorage;
		private DashboardEventsManager eventsManager;

		/// <summary>
		/// Remembers a highlight that is due but could not play yet, for example because the button
		/// was disabled. Disable leaves this flag set, so the highlight resumes on the next enable.
		/// </summary>
		private bool shouldPlayFTUEAnimation = false;
		private bool achievementFTUEAnimationPlaying = false;

		private bool eventAnimationPlaying = false;

		private Button myButton;
		private ThrottleCallback myButtonClickThrottled;

		public void Init()
		{
            if (myButton == null)
            {
                myButton = GetComponentInChildren<Button>() as Button;
            }
            myButtonClickThrottled = new ThrottleCallback(() => {
                OpenExtendedMenu();
            }, "menuButtonClick");

            EventBus.Instance.AddListener<ProviderRequestAsync<IFtueStorage>>(this, (ProviderRequestAsync<IFtueStorage> ev) => {
				ftueStorage = ev.instance;
			});

			EventBus.Instance.AddListener<ProviderRequestAsync<DashboardEventsManager>>(this, (ProviderRequestAsync<DashboardEventsManager> ev) => {
				eventsManager = ev.instance;
				// Re-checked on arrival, because CheckEvents returns early while eventsManager is
				// null.
				CheckEvents ();
			});

			AddListeners();

			// The button starts non-interactable until Enable is called.
			Disable();
		}

		private void AddListeners()
		{
			EventBus.Instance.AddListener<AchievementChannel.AchievementsFTUEToastShown>(this, (AchievementChannel.AchievementsFTUEToastShown ev) => {PlayAchievementFTUEAnimation();});
			EventBus.Instance.AddListener<AchievementChannel.AchievementsFTUEToastClosed>(this, (AchievementChannel.AchievementsFTUEToastClosed ev) => {shouldPlayFTUEAnimation = false; StopAchievementFTUEAnimation();});
			EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, (GameChannel.BeforeStopGame ev) => { shouldPlayFTUEAnimation = false; StopAchievementFTUEAnimation(); });

			EventBus.Instance.AddListener<DashboardEventsChannel.EventStatusChanged>(this, (DashboardEventsChannel.EventStatusChanged ev) => { CheckEvents(); });

			// The board bus belongs to the current game, so its AutoWin listener is added on each
			// StartGame and removed on BeforeStopGame.
			EventBus.Instance.AddListener<GameChannel.StartGame>(this, (GameChannel.StartGame ev) =>
			{	
				if (GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.GetUserBoard() != null) {
                    boardBus = GameKlondikeBase.Instance.GetUserBoard().myBus;
                    if (boardBus != null) {
					    boardBus.AddListener<BoardChannel.AutoWin>(this, (BoardChannel.AutoWin e) => {
						    shouldPlayFTUEAnimation = false;
						    StopAchievementFTUEAnimation();
					    });
                    }
                }
			});
			EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, (GameChannel.BeforeStopGame ev) =>
			{
				if (boardBus != null)
				{
					boardBus.RemoveAllListeners(this);
					boardBus = null;
				}
			});
		}

		public void OnClick() {
            myButtonClickThrottled.Trigger();
        }

        public void ReleaseObject() {
			if (boardBus != null)
			{
				boardBus.RemoveAllListeners(this);
				boardBus = null;
			}
			EventBus.Instance.RemoveAllListeners(this);
		}

		private void PlayAchievementFTUEAnimation()
		{
			// Plays when FTUE storage is at achievements step 3 or a pending request is flagged.
			// Example: at step 3 with the button disabled, only the flag is set. When
			// InteractableStateChanged(true) arrives, the flag makes it play and the step moves to
			// 4, which CollectionModalButton later looks for.
			if ((ftueStorage != null && ftueStorage.GetStepFor("achievements") == 3) || shouldPlayFTUEAnimation)
			{
				if (!myButton.interactable)
				{
					shouldPlayFTUEAnimation = true;
					return;
				}
				StopEventAnimation();
				shouldPlayFTUEAnimation = true;
				achievementFTUEAnimationPlaying = true;
				ftueStorage.SetStepFor(4, "achievements");
				AnimationHelper.StartAllAnimationsInChildren(gameObject, "StartFTUEAnimation");
			}
		}

		private void StopAchievementFTUEAnimation()
		{
			// Leaves shouldPlayFTUEAnimation untouched; callers that end the highlight for good
			// clear it themselves.
			if (achievementFTUEAnimationPlaying)
			{
				achievementFTUEAnimationPlaying = false;

				AnimationHelper.StartAllAnimationsInChildren(gameObject, "StopFTUEAnimation");
			}
		}

        private void OpenExtendedMenu() {
			// Clicking during the highlight counts as completing the profile step.
			if(achievementFTUEAnimationPlaying)
			{
				shouldPlayFTUEAnimation = false;
				StopAchievementFTUEAnimation();

				EventBus.Instance.Publish(new FtueChannel.FtueStepComplete("profile"));
			}
			if (eventAnimationPlaying)
			{
				StopEventAnimation();
			}

			eventBus.Publish(new NavigationChannel.Open(new TowerNavigationChannel.ExtendedMenuScreen(Jalbelio.Navigation.Manager.ScreenType.Modal)));

		}

		public void InteractableStateChanged(bool enabled)
		{
			if (!enabled && achievementFTUEAnimationPlaying)
			{
				StopAchievementFTUEAnimation();
			} else if (enabled)
			{
				PlayAchievementFTUEAnimation();
			}

		}

		public void Enable()
		{
			myButton.interactable = true;
			CheckEvents();
		}
		public void Disable()
		{
			myButton.interactable = false;
			StopAchievementFTUEAnimation();
		}

		private void OnDestroy()
		{
			ReleaseObject();
		}

		private void CheckEvents() {

			if (eventsManager == null) {
				Log("Missing events manager!");
				return;
			}

			DashboardEvent activeEvent = eventsManager.GetActiveEvent();
			if (activeEvent != null) {
				DashboardEvent.Status activeEventStatus = eventsManager.GetActiveEventStatus();

				// Each phase shows the notice only if the user has not seen that phase and the
				// event's popup flag for it is false.
				bool showPreEvent = activeEventStatus == DashboardEvent.Status.PreEvent && !activeEvent.UserHasSeenPreEvent() && !activeEvent.preEventPopup;
				bool showActiveEvent = activeEventStatus == DashboardEvent.Status.Active && !activeEvent.GetUserHasSeenActive() && !activeEvent.activeEventPopup;
				bool showPostEvent = activeEventStatus == DashboardEvent.Status.PostEvent && !activeEvent.UserHasSeenPostEvent()  && !activeEvent.postEventPopup;
				if (showPreEvent || showActiveEvent || showPostEvent) 
				{
					StartEventAnimation();
				}

			}
		}


		private void StartEventAnimation()
		{
			// Suppressed while the FTUE highlight plays. It is not queued, so it only appears on a
			// later CheckEvents.
			if(achievementFTUEAnimationPlaying)
			{
				return;
			}

			if(!eventAnimationPlaying)
			{
				eventAnimationPlaying = true;
				eventNotificationIconHolder.SetActive(true);
				AnimationHelper.StartAllAnimationsInChildren(eventNotificationIconHolder, "StartEventAnimation");
			}
		}

		private void StopEventAnimation()
		{
			if(eventAnimationPlaying)
			{
				eventAnimationPlaying = false;
				eventNotificationIconHolder.SetActive(false);
				AnimationHelper.StartAllAnimationsInChildren(eventNotificationIconHolder, "StopEventAnimation");
			}
		}

	}
}
