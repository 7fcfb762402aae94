/*
 * Magic button with a quantity display that also reflects a dashboard event whose bundle is
 * "magic_almighty". While that event is Active, it shows the event graphics and sends magic
 * actions flagged true. Touches are ignored without a board model, while power-ups are blocked,
 * during auto-win, or when the button can't be pressed. Shop and welcome-gift grants defer the
 * count and re-enabling until the currency animation finishes. ForceSetState overrides later board
 * magic state events.
 */
using UnityEngine;
using Jalbelio.Events;
using AlraVex;
using Jalbelio.Framework;
using Jalbelio.Currencies;
using static Jalbelio.Currencies.Currency;
using Jalbelio.DashboardEvents;
using static Jalbelio.Events.StickyChannel;
using System;

public class DashboardEventMagicButtonWithQuantity : MagicButtonWithQuantity
{
	public GameObject defaultImageContainer;
	public GameObject eventActiveImageContainer;

	protected DashboardEventsManager eventsManager;
	protected bool disabledByMenuBar;
	protected bool waitForInAnimation = false;

	protected override void Init()
	{
		base.Init();

		// The events manager arrives asynchronously; until then, CheckActiveEvent treats the event
		// as inactive and shows the default graphics.
		EventBus.Instance.AddListener<ProviderRequestAsync<DashboardEventsManager>>( this, ( ProviderRequestAsync<DashboardEventsManager> e ) =>
		{
			eventsManager = e.instance;
			CheckActiveEvent();
		} );
		disabledByMenuBar = false;
	}

	protected override void AddListeners()
	{
		base.AddListeners();
		EventBus.Instance.AddListener<DashboardEventsChannel.EventStatusChanged>(this, AtDashboardEventStatusChanged);
		EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Magic>>(this, AtMagicAnimationFinished);
	}

	protected override float GetClickThrottleTime()
	{
		return 1.2f;
	}

	protected override void AtTouch()
	{
		if (boardViewModel == null || boardViewModel.getModel() == null)
		{
			Logger.Warn("Game is not running but Magic is pressed.");
			return;
		}

		if (boardViewModel.getModel().powerupBlockers > 0) {
			Logger.Info("Ignored magic touch because powerupBlockers");
			return;
		}

		if (boardViewModel.getModel().autoWinRunning) {
			Logger.Info("Ignored magic touch because auto win is running");
			return;
		}

		// canPressButton is cleared after publishing, so later touches are refused until a
		// quantity update, animation finish or magic state event sets it again.
		if (canPressButton && myButton.interactable)
		{
			try
			{
				if(CheckActiveEvent())
				{ // public event. 
					boardViewModel.getModel().myBus.Publish(new BoardChannel.MagicActionEvent(true));
				}
				else
				{
					boardViewModel.getModel().myBus.Publish(new BoardChannel.MagicActionEvent());
				}
				canPressButton = false;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
		else {
			Logger.Info("Ignored magic touch because canPressButton is false");
		}
	}

	protected override void AtMagicQuantityUpdate(CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Magic> ev)
	{
		if (ev.ShouldUpdateVisually())
		{
			// For these sources the text is not set here; AtMagicAnimationFinished reads the store
			// and sets it once the animation ends.
			if (ev.source == CurrencyUpdateSource.Shop || ev.source == CurrencyUpdateSource.WelcomeGift)
			{
				waitForInAnimation = true;
			} else
			{
				SetMagicQuantityText(ev.newValue);
			}
		}

		// While an animation is pending, re-enabling and the callback wait for
		// AtMagicAnimationFinished. Example: a shop grant from 2 to 5 sets waitForInAnimation and
		// skips both here.
		if (!waitForInAnimation)
		{
			if (ev.newValue > 0)
			{
				canPressButton = true;
			}

			if (ev.GetDifference() > 0 && ev.source == CurrencyUpdateSource.Shop && onMagicQuantityUpdated != null)
			{
				onMagicQuantityUpdated.Invoke();
			}
		}
	}

	private void AtMagicAnimationFinished(ShopChannel.CurrencyAnimationFinished<Magic> ev)
	{
		if(waitForInAnimation)
		{
		waitForInAnimation = false;
		// The shown count comes from a fresh currency query through a callback, not from the event
		// that started the animation.
		EventBus.Instance.Publish( new CurrenciesChannel.GetAvailableCurrency<Magic>( new CurrenciesChannel.UserAvailableCurrency( ( int magic, int timestamp ) => {
			    SetMagicQuantityText(magic);
			} ) ) );

			canPressButton = true;
			if (onMagicQuantityUpdated != null)
			{
				onMagicQuantityUpdated.Invoke();
			}
		}
	}

	private void SwitchEventGraphics(bool eventIsActive)
	{
		defaultImageContainer.SetActive(!eventIsActive);
		eventActiveImageContainer.SetActive(eventIsActive);
	}

	private bool CheckActiveEvent() // for 'huge spike' event, activate event only during LIVE phase.
	{
		bool eventIsActive = false;
		
		if( eventsManager != null )
		{
			DashboardEvent dashEvent = eventsManager.GetActiveEvent();
			if (dashEvent != null && dashEvent.functionalityBundle == "magic_almighty")
			{
				DashboardEvent.Status stat = eventsManager.GetActiveEventStatus();
				if (stat == DashboardEvent.Status.Active)
				{
					eventIsActive = true;
				}
			}
		}
		
		// Graphics are refreshed on every call, so both the manager's arrival and each touch
		// update the button's look.
		SwitchEventGraphics(eventIsActive);

		return eventIsActive;
	}

	private void AtDashboardEventStatusChanged(DashboardEventsChannel.EventStatusChanged e)
	{
		if (e.dashboardEvent.functionalityBundle == "magic_almighty")
		{
			DashboardEvent.Status stat = eventsManager.GetEventStatus(e.dashboardEvent);
			// Only ending statuses reset the graphics; activation is picked up the next time
			// CheckActiveEvent runs.
			if(stat == DashboardEvent.Status.PostEvent
				|| stat == DashboardEvent.Status.Finished)
			{
				SwitchEventGraphics(false);
			}
		}
	}

	protected override void AtMagicStateEvent( BoardChannel.MagicStateEvent stateEvent )
    {
        if( disabledByMenuBar ) return;
        
        if( stateEvent.state == MagicPowerUp.MagicState.Disabled )
        {
            myButton.interactable = false;
            canPressButton = false;
		}
        else
        {
            myButton.interactable = true;
            canPressButton = true;
        }
    }

	/// <summary>
	/// Passing false disables the button and makes AtMagicStateEvent ignore later states; passing
	/// true lifts that block.
	/// </summary>
	public void ForceSetState(bool newState)
	{
		myButton.interactable = newState;
		canPressButton = newState;
		disabledByMenuBar = !newState;
	}
}
