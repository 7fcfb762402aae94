/*
 * Shows a button that can start an automatic finish by publishing AutoWin on the board bus.
 * AttachToBoard must run first. It stores the bus, builds the throttled click callback, hides the
 * object and subscribes to the global game start, stop and finish events. AtStartGame then
 * subscribes to board events, and when the module enables the toggle setting, auto-win can also
 * start by itself after the face-down check or after cards reach their destination. After AutoWin
 * is published the button drops its board listeners, and the button is either hidden or its
 * background is swapped for the message child.
 */
using AlraVex;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

namespace AlraVex
{
	public class AutoWinButton : LanmeLia,IPointerClickHandler
	{
		protected IEventBus boardBus;
		/// <summary>
		/// Clicks go through this wrapper rather than calling Trigger directly; its throttleTime is
		/// set to 0.5 in AttachToBoard.
		/// </summary>
		protected ThrottleCallback eventTrigger;
		protected GameObject button;
		protected GameObject message;
		private AutoWinButtonMHModule module;

		public void AttachToBoard(IEventBus boardBus)
		{
			module = GetMHModule<AutoWinButtonMHModule>();
			this.boardBus = boardBus;

			// Both flags are reset here, so every attachment to a board starts idle.
			autoWinRunning = false;
			listenToCardSentEvent = false;

			eventTrigger = new ThrottleCallback(Trigger, "AutoWinButton");
			eventTrigger.throttleTime = 0.5f;

			// Stays hidden until a CheckFaceDownCards event reports that no face-down cards
			// remain.
			this.gameObject.SetActive(false);

			EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
			EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
			EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtGameFinished);

			// The Background and UserMessage children are optional. When one is missing, its field
			// stays null and StartAutoWin skips it.
			Transform t = this.transform.Find("Background");
			if (t != null) 
			{
				button = t.gameObject as GameObject;
			}

			t = this.transform.Find("UserMessage");
			if (t != null) 
			{
				message = t.gameObject as GameObject;
				if (message != null)
				{
					message.SetActive(false);
				}
			}

		}

		public void OnPointerClick (PointerEventData eventData)
		{
			// Once the automatic path has started, clicks are ignored so AutoWin is not published
			// a second time from here.
			if(autoWinRunning)
			{
				return;
			}

			eventTrigger.Trigger();
		}


		protected void Trigger()
		{
			// Publishes the same AutoWin event as StartAutoWin. It also drops the global game
			// listeners, so the button ignores later game events until AttachToBoard runs again.
			boardBus.Publish<BoardChannel.AutoWin>(new BoardChannel.AutoWin(searchFaceDownCards: false));
			RemoveListeners();
			this.gameObject.SetActive(false);
		}


		protected bool autoWinRunning = false;

		/// <summary>
		/// Armed when no face-down cards remain but auto-win has not started yet.
		/// AtCardsReachedDestination returns at once while it is false.
		/// </summary>
		protected bool listenToCardSentEvent;

		protected void AtStartGame(GameChannel.StartGame startGameEvent)
		{
			// The face-down listener is added on every game start. The destination listener is
			// added only when the toggle setting is on.
			boardBus.AddListener<BoardChannel.CheckFaceDownCards>(this,AtCheckFaceDownCards);

			if(HasAutoWinToggleSetting())
			{
				var model = startGameEvent.game.userSolitaireBoardViewModel.getModel();
				var blockCount = model.GetBlockedCardsCount();

				// When the board starts with zero blocked cards, the card-sent path is armed at
				// once instead of waiting for a CheckFaceDownCards event.
				if(blockCount==0)
				{
					listenToCardSentEvent = true;
				}
					
				boardBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this,AtCardsReachedDestination);
			}
		}
			
		private void AtCheckFaceDownCards(BoardChannel.CheckFaceDownCards e)
		{
			// Without the toggle setting, this line alone decides visibility: the button is shown
			// when no face-down cards remain and hidden otherwise.
			this.gameObject.SetActive(!e.hasFaceDownCards);

			if(HasAutoWinToggleSetting())
			{
				if(! e.hasFaceDownCards)
				{
					// If the profile setting is on, auto-win starts immediately. If it is off, the
					// card-sent path is armed and the button is hidden again, overriding the
					// SetActive call above.
					if(UserProfileSettings.AutoWinSetting)
					{
						StartAutoWin();
					}
					else
					{
						listenToCardSentEvent = true;
						if(this.gameObject.activeSelf)
						{
							this.gameObject.SetActive(false);
						}
					}
				}
				else
				{
					listenToCardSentEvent = false;
				}
			}
		}
			
		/// <summary>
		/// Example: the toggle is enabled and AutoWinSetting is off at the face-down check, so the
		/// flag is armed. If the setting is turned on later, the next cards-reached event shows the
		/// button and starts auto-win.
		/// </summary>
		private void AtCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e)
		{
			if(!listenToCardSentEvent)
				return;

			if(UserProfileSettings.AutoWinSetting)
			{
				if(!this.gameObject.activeSelf)
				{
					this.gameObject.SetActive(true);
				}
				StartAutoWin();
			}
		}


		private void StartAutoWin()
		{
			// Both the face-down path and the card-sent path can reach this method, so a second
			// start is ignored.
			if (autoWinRunning) 
			{
				return;
			}

			autoWinRunning = true;
			boardBus.Publish<BoardChannel.AutoWin>(new BoardChannel.AutoWin(searchFaceDownCards: false));
			// Only board listeners are dropped. The global stop and finish listeners stay, so the
			// button can still be hidden when the game ends.
			boardBus.RemoveAllListeners (this);

			// This local Button shadows the button field, which is a GameObject; the field is
			// reached through this.button below.
			Button button = this.gameObject.GetComponent<Button> ();
			if (button != null) 
			{
				button.interactable = false;
			}

			if (this.button != null) 
			{
				this.button.SetActive (false);
			}

			if (this.message != null) 
			{
				this.message.SetActive (true);
			}
		}

		private bool HasAutoWinToggleSetting()
		{
			// Returns false when the module is not found, so every toggle-dependent branch is
			// skipped.
			return module != null && module.enabled.AsBool && module.has_auto_win_toggle_setting.AsBool;
		}

		protected void AtBeforeStopGame(GameChannel.BeforeStopGame e)
		{
			// A failure while unsubscribing is logged instead of escaping the stop-game handler.
			try
			{
				RemoveListeners();
				this.gameObject.SetActive(false);
			}
			catch(Exception error)
			{
				this.Log("Error removing listeners on AutoWinButton at before stop game : " + error.Message);
			}
		}

		protected void AtGameFinished(GameChannel.TheGameHasFinished e)
		{
			try
			{
				RemoveListeners();
				this.gameObject.SetActive(false);
			}
			catch(Exception error)
			{
				this.Log("Error removing listeners on AutoWinButton at game finish : " + error.Message);
			}
		}

		void RemoveListeners()
		{
			EventBus.Instance.RemoveAllListeners (this);
			boardBus.RemoveAllListeners (this);
		}

		void OnDestroy()
		{
			RemoveListeners();

		}
	}
}

/// <summary>
/// Module read by HasAutoWinToggleSetting; the toggle property defaults to the string false.
/// </summary>
public class AutoWinButtonMHModule : MHModule
{
	public Jalbelio.Framework.Modules.MHModuleProperty has_auto_win_toggle_setting = new Jalbelio.Framework.Modules.MHModuleProperty("has_auto_win_toggle_setting","false");
}
