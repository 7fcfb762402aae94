/*
 * Shows the magic button's counter and swaps the button art while a "magic_almighty" or
 * "magic_discover" dashboard event is present. Init adds a listener that stores the events manager
 * when it is provided. Server updates and status changes then call CheckActiveEvent, which picks
 * the containers to show and reports whether a touch should use the almighty mode. For positive
 * magic gains from shop, welcome gift, leaderboard or event rewards, waitForInAnimation holds back
 * the counter. The matching currency-animation-finished event then re-reads the amount, fires the
 * quantity callbacks and clears the flag.
 */
using Jalbelio.Currencies;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using System;
using UnityEngine;
using DG.Tweening;

namespace Jalbelio.BoardV2.Magic
{
	[RequireComponent(typeof(UnityEngine.UI.Button))]
	public class MagicButtonWithQuantityAndEventsBoardV2 : MagicButtonWithQuantityBoardV2
	{
		/// <summary>
		/// Shown only while no recognised event is active; the almighty and discover containers
		/// below, with their extras, are shown only for their own bundle.
		/// </summary>
		public GameObject defaultImageContainer;
		public GameObject eventActiveMagicAlmightyContainer, eventActiveMagicAlmightyExtraContainer;
		public GameObject eventActiveMagicDiscoverContainer, eventActiveMagicDiscoverExtraContainer;

		/// <summary>
		/// Stays null until the provider callback in Init runs; until then CheckActiveEvent shows
		/// the default art and returns false.
		/// </summary>
		protected DashboardEventsManager eventsManager;

		/// <summary>
		/// Set by AtMagicQuantityUpdate for animated gains and cleared by AtMagicAnimationFinished,
		/// so the counter skips the new value until the gain animation ends.
		/// </summary>
		protected bool waitForInAnimation;

		
        public override void Init(SolitaireBoardModel boardModel)
		{
			base.Init(boardModel);
			// The callback also refreshes the art at once, because no server or status event may
			// arrive after the manager is provided.
			EventBus.Instance.AddListener<Events.StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, (e) =>
			{
				eventsManager = e.instance;
				CheckActiveEvent();
			});
		}

		protected override void AddListeners()
		{
			base.AddListeners();

			// Both handlers only call CheckActiveEvent, so the art follows every change to the
			// event list or to an event's status.
			EventBus.Instance.AddListener<DashboardEventsChannel.UpdatedEventsFromServer>(this, AtUpdatedEventsFromServer);
			EventBus.Instance.AddListener<DashboardEventsChannel.EventStatusChanged>(this, AtDashboardEventStatusChanged);
			EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Currency.Magic>>(this, AtMagicAnimationFinished);
		}

		/// <summary>
		/// Overrides the base class throttle for this button with a value of 1.2.
		/// </summary>
		protected override float GetClickThrottleTime()
		{
			return 1.2f;
		}

		protected override void AtTouch()
		{
			// Touches can arrive after the board is torn down, for example through the shop's
			// UseCurrencyInShop listener, so a missing board, manager set or bus is logged and
			// ignored.
			if (myBoard == null || myBoard.managers == null || myBoard.myBus == null)
			{
				Logger.Warn("Game is not running but Magic is pressed.");
				return;
			}
			if (myBoard.managers.inputBlocker.CanClick(InputBlocker.BlockedComponent.Magic))
			{
				try
				{
					// CheckActiveEvent also refreshes the art, and its result picks the
					// constructor: the three-argument form only for an active "magic_almighty"
					// event.
					if (CheckActiveEvent())
					{
						myBoard.myBus.Publish(new BoardV2Channel.MagicActionEvent(true, false, BoardV2Channel.MagicActionEvent.MagicAnimationStyle.FromMagicButton));
					}
					else
					{
						myBoard.myBus.Publish(new BoardV2Channel.MagicActionEvent(false, BoardV2Channel.MagicActionEvent.MagicAnimationStyle.FromMagicButton));
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			else
			{
				Logger.Info("Ignored magic touch because canPressButton is false");
			}

		}

		protected void AtUpdatedEventsFromServer(DashboardEventsChannel.UpdatedEventsFromServer e)
		{
			CheckActiveEvent();
		}

		protected void AtDashboardEventStatusChanged(DashboardEventsChannel.EventStatusChanged e)
		{
			CheckActiveEvent();
		}

		/// <summary>
		/// Returns true only when the active event's bundle is "magic_almighty" and its status is
		/// Active. An active "magic_discover" event switches the art but returns false. Any other
		/// bundle, or no manager or event, shows the default image and returns false. Example:
		/// bundle "magic_discover" with status Active gives eventIsActive true, bundle
		/// "magic_discover" and result false.
		/// </summary>
		protected bool CheckActiveEvent()
		{
            bool keepBoardActive = false;
            bool eventIsActive = false;
            string eventFunctionalityBundle = String.Empty;

            if (eventsManager != null && eventsManager.GetActiveEvent() != null)
            {
                DashboardEvent activeEvent = eventsManager.GetActiveEvent();
                if (activeEvent.functionalityBundle == "magic_almighty")
                {
                    eventIsActive = eventsManager.GetActiveEventStatus() == DashboardEvent.Status.Active;
                    eventFunctionalityBundle = activeEvent.functionalityBundle;
                    keepBoardActive = activeEvent.functionalityBundle == "magic_almighty" && eventIsActive;
                }

                if (activeEvent.functionalityBundle == "magic_discover")
                {
                    eventIsActive = eventsManager.GetActiveEventStatus() == DashboardEvent.Status.Active;
                    eventFunctionalityBundle = activeEvent.functionalityBundle;
                    keepBoardActive = false;
                }
            }

            SwitchEventGraphics(eventIsActive, eventFunctionalityBundle);
			return keepBoardActive;
		}

        /// <summary>
        /// Each container is null-checked, so unassigned ones are skipped. At most one event pair
        /// is shown, since the bundle string can match only one literal.
        /// </summary>
        protected void SwitchEventGraphics(bool eventIsActive, string functionalityBundle)
        {
            if (defaultImageContainer != null)
            {
                defaultImageContainer.SetActive(!eventIsActive);
            }

            if (eventActiveMagicAlmightyContainer != null)
            {
                eventActiveMagicAlmightyContainer.SetActive(eventIsActive && functionalityBundle == "magic_almighty");
            }

            if (eventActiveMagicAlmightyExtraContainer != null)
            {
                eventActiveMagicAlmightyExtraContainer.SetActive(eventIsActive && functionalityBundle == "magic_almighty");
            }

            if (eventActiveMagicDiscoverContainer != null)
            {
                eventActiveMagicDiscoverContainer.SetActive(eventIsActive && functionalityBundle == "magic_discover");
            }

            if (eventActiveMagicDiscoverExtraContainer != null)
            {
                eventActiveMagicDiscoverExtraContainer.SetActive(eventIsActive && functionalityBundle == "magic_discover");
            }
        }

        /// <summary>
        /// Unlike the base handler, this override does not invoke onMagicQuantityUpdated here; for
        /// animated gains it is invoked in AtMagicAnimationFinished instead.
        /// </summary>
        protected override void AtMagicQuantityUpdate(CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic> ev)
        {
            if (ev.ShouldUpdateVisually())
            {
                // Example: a shop purchase taking magic from 5 to 8 gives a difference of 3, so
                // the text stays at 5 until the animation ends. A gain from another source, or a
                // loss, sets the text at once.
                if (ev.GetDifference() > 0 && (
                ev.source == CurrencyUpdateSource.Shop ||
                ev.source == CurrencyUpdateSource.WelcomeGift ||
                ev.source == CurrencyUpdateSource.LeaderboardReward ||
                ev.source == CurrencyUpdateSource.EventReward))
                {
                    waitForInAnimation = true;
                }
                else
                {
                    SetMagicQuantityText(ev.newValue);
                }
            }
        }

        protected void AtMagicAnimationFinished(ShopChannel.CurrencyAnimationFinished<Currency.Magic> ev)
        {
            // Without a deferred update the finish event changes nothing here. The flag is cleared
            // first, so a second finish event does not repeat the callbacks.
            if (waitForInAnimation)
            {
                waitForInAnimation = false;

                // The amount is read fresh from the currency store instead of taken from the
                // earlier update event, so gains during the animation are included.
                EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>(new CurrenciesChannel.UserAvailableCurrency(
                    delegate (int magic, int timestamp)
                    {
                        SetMagicQuantityText(magic);

                    }
                )));
                if (this.onMagicQuantityUpdated != null) {
                    this.onMagicQuantityUpdated.Invoke();
                }

                // onMagicQuantityAnimationFinished runs 0.75 after the counter updates, giving
                // listeners of onMagicQuantityUpdated that interval first.
                DG.Tweening.Sequence sequence = DG.Tweening.DOTween.Sequence();
                sequence.AppendInterval(0.75f);
                sequence.AppendCallback(delegate {
                    if (this.onMagicQuantityAnimationFinished != null) {
                        this.onMagicQuantityAnimationFinished.Invoke();
                    }
                });
                sequence.Play();
            }
        }
	}
}
