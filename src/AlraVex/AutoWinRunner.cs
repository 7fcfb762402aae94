/*
 * Plays out the end of a game automatically once the board bus publishes AutoWin. AttachToBoard
 * stores the board model, view model and bus, and subscribes to AutoWin. StartAutoWin enables the
 * auto-end manager and launches two coroutines that share the running and paused flags. One
 * coroutine repeatedly asks the manager for an auto-end move; the other feeds the draw and discard
 * piles by sending synthetic pointer events to card views. StopAutoWin, called on BeforeStopGame
 * and on destroy, clears the references and stops the coroutines, and both loops also exit when
 * they find a null model.
 */
using System;
using System.Collections;
using Jalbelio.Events;
using Jalbelio.Base;
using UnityEngine;
using UnityEngine.EventSystems;

namespace AlraVex
{
	public class AutoWinRunner : LanmeLia 
	{
		protected SolitaireBoardModel boardModel;
		protected SolitaireBoardKlondikeVM boardViewModel;
		protected IEventBus boardBus;

		protected bool destroyed;
		protected bool running;
		protected bool paused;

		/// <summary>
		/// Delays in seconds: between auto-end attempts, between idle touch passes, after a deck
		/// reset, and between pointer click and pointer exit.
		/// </summary>
		protected float autoEndDelay = 0.25f;
		protected float clickerDelay = 0.5f;
		protected float deckResetDelay = 1.2f;
		protected float pressedDuration = 0.1f;
		/// <summary>
		/// When true, each pass taps the top discard card before dealing with the draw pile.
		/// </summary>
		protected bool simulateTouchOnDiscardPile = true;

		void Start ()
		{
			base.Start();
			AddListeners();
		}


		void AddListeners()
		{
			EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this,(GameChannel.BeforeStopGame e)=>{
				StopAutoWin();				
			});
		}

		public void AttachToBoard(SolitaireBoardModel boardModel , SolitaireBoardKlondikeVM boardViewModel)
		{
			this.boardModel = boardModel;
			this.boardViewModel = boardViewModel;
			boardBus = boardModel.myBus;

			boardBus.AddListener<BoardChannel.AutoWin>(this,(BoardChannel.AutoWin e)=>{
				StartAutoWin();
			});
		}


		void StartAutoWin()
		{
			running = true;
			paused = false;
			boardModel.player.managers.autoEndManager.Enable();
			StartCoroutine(DoAutoEnd());
			StartCoroutine(SimulateTouch());
		}

		void StopAutoWin()
		{
			// Once OnDestroy has finished, later calls skip the cleanup entirely.
			if (destroyed)
				return;
			
			running = false;
			try
			{

				if(boardBus!=null)
					boardBus.RemoveAllListeners(this);
				// Nulling the model and view model is what makes DoAutoEnd and SimulateTouch leave
				// via yield break if they are still running.
				boardBus = null;

				boardModel = null;
				boardViewModel = null;

				// Here this != null uses Unity's overloaded comparison, which is false for a
				// destroyed object.
				if(this!=null && this.gameObject != null)
					StopAllCoroutines();
			}
			catch(Exception e){ Debug.LogException(e);}

		}

		IEnumerator DoAutoEnd()
		{
			while(true) 
			{
				// A paused state adds one extra delay before the attempt, but the attempt below
				// still runs, with the manager disabled by Pause.
				if (paused) {
					yield return new WaitForSeconds (autoEndDelay);
				}

				if (boardModel == null) {
					yield break;
				}

				// Called every autoEndDelay (0.25 s) until boardModel is cleared; the loop has no
				// end condition of its own.
				boardModel.player.managers.autoEndManager.TryDoAutoEndMove (null);
				yield return new WaitForSeconds (autoEndDelay);
			}
		}

		IEnumerator SimulateTouch()
		{
			// The first wait gives the auto-end loop a head start before any taps.
			yield return new WaitForSeconds(clickerDelay);
			bool actionMade = false;

			while(true)
			{
				while(paused) {
					yield return new WaitForSeconds(clickerDelay);
				}

				actionMade = false;

				if(boardViewModel == null)
				{
					yield break;
				}

				// When both piles are empty there is nothing left to feed, so this coroutine ends
				// while DoAutoEnd keeps running.
				if(boardViewModel.pileDrawView.GetModel().cards.Count == 0 && boardViewModel.pileDiscardView.GetModel().cards.Count == 0)
				{
					break;
				}

				Card card = null;
				// This tap is skipped while any card is moving to the discard pile.
				if (simulateTouchOnDiscardPile && !boardModel.IsAnyCardMovingNowToDiscard()) {
					card = boardViewModel.pileDiscardView.GetModel().GetLastCard ();
					if (card != null) {
						actionMade = true;
						yield return StartCoroutine (SimulateTouchOnCard(card));

					}
				}

				// If Pause was called during the tap, the pass restarts and then waits in the
				// paused loop.
				if (paused)
					continue;

				// When the draw pile is empty and the discard pile holds more than one card, a
				// player-input DeckReset is published if CanDoDeckReset allows it. With exactly
				// one discard card, the else branch runs instead.
				if(boardViewModel.pileDrawView.GetModel().cards.Count == 0 && boardViewModel.pileDiscardView.GetModel().cards.Count > 1)
				{
					if( boardModel.CanDoDeckReset(true) )
						boardModel.myBus.Publish<BoardChannel.DeckReset>(new BoardChannel.DeckReset(BoardChannel.MoveCardSource.PLAYER_INPUT,false));
						
					// This counts as an action even when the reset was refused, so the full
					// deckResetDelay still applies.
					actionMade = true;
					yield return new WaitForSeconds(deckResetDelay);
				}
				else if (!boardModel.IsAnyCardMovingNowToDiscard())
				{
					card = boardViewModel.pileDrawView.GetModel().GetLastCard();
					if (card != null)
					{
						actionMade = true;
						yield return StartCoroutine(SimulateTouchOnCard(card));
					}


				}


				if (paused)
					continue;

				// Only idle passes wait clickerDelay. After a tap or a reset, the next pass starts
				// at once.
				if(!actionMade)
				{
					yield return new WaitForSeconds(clickerDelay);
				}
			}

		}

		IEnumerator SimulateTouchOnCard(Card card)
		{
			this.Log("AutoWinButton", "Simulate Submit on " + boardViewModel.cardModelToViewModel[card].gameObject.name);
			var dummyPointer = new PointerEventData(EventSystem.current);
			// Sends enter then click, holds for pressedDuration (0.1 s) and then sends exit,
			// imitating a tap on the card view.
			ExecuteEvents.Execute<IPointerEnterHandler>(boardViewModel.cardModelToViewModel[card].gameObject, dummyPointer, ExecuteEvents.pointerEnterHandler);
			ExecuteEvents.Execute<IPointerClickHandler>(boardViewModel.cardModelToViewModel[card].gameObject, dummyPointer, ExecuteEvents.pointerClickHandler);

			yield return new WaitForSeconds(pressedDuration);

			ExecuteEvents.Execute<IPointerExitHandler>(boardViewModel.cardModelToViewModel[card].gameObject, dummyPointer, ExecuteEvents.pointerExitHandler); 

		}

		void OnDestroy ()
		{
			StopAutoWin();
			StopAllCoroutines();
			EventBus.Instance.RemoveAllListeners(this);
			// The flag is set last so StopAutoWin above still does its cleanup; any later call to
			// StopAutoWin returns early.
			destroyed = true;
		}

		public void Pause()
		{
			// Pause and Resume do nothing before StartAutoWin or after StopAutoWin, because
			// running is false then.
			if(!running)
				return;

			if(!paused)
			{
				paused = true;
				boardModel.player.managers.autoEndManager.Disable();
			}
		}

		public void Resume()
		{
			if(!running)
				return;

			if(paused)
			{
				paused = false;
				boardModel.player.managers.autoEndManager.Enable();
			}
		}
	}
}
