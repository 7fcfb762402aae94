/*
 * Finishes a solitaire game automatically once the board reports that no face-down cards remain.
 * Global start, pause, resume and stop events are listened to only when the module is enabled at
 * construction. Game start then subscribes to board events for face-down checks and for all cards
 * being sent. Each move payload hooked through AttachListeners reports back in
 * AtProcessingFinished, which starts the DoAutoEnd coroutine on the board view when no face-down
 * cards remain. The coroutine tries one move per pass in priority order and stops when none
 * applies or when StopAutoWin runs; pausing only sets flags that it polls. FillFoundations is a
 * separate debug-build helper that moves cards onto the foundations in order.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.BoardV2.AutoWin {
	public class AutoWinBoardV2 : SolitaireBoardComponent, IMoveCallbackListener
	{
		public bool isRunning { get; private set; }

		private DrawDeckInput drawDeckInput;
		private AutoWinButtonMHModule module;
		
		private bool isGameStarted;
		private bool isPaused;
		private bool isGamePaused;
		private float lastAnimationDelay;
		/// <summary>
		/// Count of nested PauseGame events; auto-win resumes only after each one has a matching
		/// ResumeGame.
		/// </summary>
		private int gamePauseCount;
		private bool fillFoundationsRunning;
		private Coroutine autoEndCoroutine;

		/// <summary>
		/// Starts true and is cleared only by a CheckFaceDownCards event that arrives while the
		/// game is not paused.
		/// </summary>
		private bool hasFaceDownCards = true;

		/// <summary>
		/// Waits in seconds used by DoAutoEnd: pauseDelay between paused polls, startDelay as the
		/// minimum first wait, and one delay for each kind of move.
		/// </summary>
		protected float pauseDelay = 0.5f;
		protected float startDelay = 1.2f;
		protected float cardTapDelay = 0.2f;
		protected float deckDrawDelay = 0.4f;
		protected float deckResetDelay = 1f;

		public AutoWinBoardV2(SolitaireBoardModel boardModel) : base(boardModel)
		{
			// The module is read once, and listeners are attached only if it is enabled at this
			// point, so enabling it later does not affect this instance.
			module = BelriLin.GetMHModule<AutoWinButtonMHModule>();
			AttachEventsListeners();
		}

		private void AttachEventsListeners()
		{
			if (module != null && module.enabled.AsBool)
			{
				EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
				EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
				EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
				EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
			}
		}

		/// <summary>
		/// Must be called for every move payload, or auto-win never learns that a move has been
		/// processed.
		/// </summary>
		public void AttachListeners(MovePayload movePayload)
		{
			movePayload.processingFinished += AtProcessingFinished;
		}

		private void AtProcessingFinished(MovePayload movePayload)
		{
			if (!IsEnabled())
			{
				return;
			}
			
			// Don't disengage
			if (isRunning)
			{
				return;
			}

			if (!hasFaceDownCards)
			{
				// The stored delay sets DoAutoEnd's first wait. The face-down listener is dropped
				// because auto-win is now starting.
				lastAnimationDelay = movePayload.animationStartDelay;
				myBoard.myBus.RemoveListener<BoardChannel.CheckFaceDownCards>(this, AtCheckFaceDownCards);
				StartAutoWin();
			}
		}

		private void AtStartGame(GameChannel.StartGame e)
		{
			isGameStarted = true;
			isGamePaused = false;

			drawDeckInput = myBoardView.GetDrawDeckInput();
			myBoard.myBus.AddListener<BoardChannel.CheckFaceDownCards>(this, AtCheckFaceDownCards);
			myBoard.myBus.AddListener<BoardChannel.PlayerSentAllCards>(this, AtPlayerSentAllCards);
		}

		private void AtPauseGame(GameChannel.PauseGame e)
		{
			if (isGameStarted)
			{
				gamePauseCount++;
				this.Log("AtPauseGame gamePauseCount=" + gamePauseCount);

				isGamePaused = true;
				PauseAutoWin();
			}
		}

		private void AtResumeGame(GameChannel.ResumeGame e)
		{
			if (isGameStarted)
			{
				gamePauseCount--;
				this.Log("AtResumeGame gamePauseCount=" + gamePauseCount);
				// Extra resumes are clamped to zero, so a negative count cannot delay unpausing
				// after the next pause.
				if (gamePauseCount <= 0)
				{
					gamePauseCount = 0;
					isGamePaused = false;

					// Make sure card aren't blocked
					if (isRunning == false && myBoard != null)
					{
						myBoard.CheckBlockedCards(false);
						// Runs the start check again through a synthetic BatteryRefill payload,
						// whose animationStartDelay then sets the first wait.
						AtProcessingFinished(MovePayload.BatteryRefill());
					}
					else
					{
						ResumeAutoWin();
					}
				}
			}
		}

		private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
		{
			StopAutoWin();
			isGameStarted = false;
			isGamePaused = false;
			gamePauseCount = 0;
		}

		private void AtPlayerSentAllCards(BoardChannel.PlayerSentAllCards e)
		{
			StopAutoWin();
		}

		private void AtCheckFaceDownCards(BoardChannel.CheckFaceDownCards e)
		{
			if (!IsEnabled())
			{
				return;
			}
			
			// Reports that arrive while the game is paused are ignored and do not clear the flag.
			if (!e.hasFaceDownCards && !isGamePaused)
			{
				hasFaceDownCards = false;
			}
		}

		private void StartAutoWin()
		{
			// Requires the board, its bus and its view; if any is missing, nothing starts and
			// isRunning stays false.
			if (isRunning == false && myBoard != null && myBoard.myBus != null && myBoardView != null)
			{
				isRunning = true;
				isPaused = false;
				// Card input is locked, with this component as the owner, while auto-win plays the
				// moves.
				myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.Cards, this);
				myBoard.myBus.Publish(new BoardChannel.AutoWin(false));
				autoEndCoroutine = myBoardView.StartCoroutine(DoAutoEnd());
			}
		}

		private void StopAutoWin()
		{
			if (isRunning)
			{
				isRunning = false;
				isPaused = false;
				// The coroutine runs on the board view, so it has to be stopped through that same
				// view.
				if (myBoardView != null && autoEndCoroutine != null)
				{
					myBoardView.StopCoroutine(autoEndCoroutine);
				}
				autoEndCoroutine = null;
			}
		}
		
		private bool HasAutoWinToggleSetting()
		{
			return module != null && module.has_auto_win_toggle_setting.AsBool;
		}

		private bool AutoWinSettingEnabled()
		{
			return AlraVex.UserProfileSettings.AutoWinSetting;
		}

		/// <summary>
		/// When the toggle setting exists, the user's setting alone decides, even while
		/// FillFoundations runs. Otherwise auto-win is off during FillFoundations and on only if
		/// the module is enabled. For example, with no toggle, the module enabled and a fill
		/// running, the result is false.
		/// </summary>
		public bool IsEnabled()
		{
			if (HasAutoWinToggleSetting())
			{
				return AutoWinSettingEnabled();
			}

			if (fillFoundationsRunning)
			{
				return false;
			}

			return module != null && module.enabled.AsBool;
		}

		/// <summary>
		/// Only sets a flag; DoAutoEnd notices it on its next pass, after the wait in progress
		/// ends.
		/// </summary>
		public void PauseAutoWin()
		{
			if (isRunning == false)
			{
				return;
			}
			
			if (isPaused == false)
			{
				isPaused = true;
				
			}
		}

		public void ResumeAutoWin()
		{
			if (isRunning == false)
			{
				return;
			}

			if (isPaused)
			{
				isPaused = false;
			}
		}

		IEnumerator DoAutoEnd()
		{
			// Waits for the larger of the last move's animation delay and startDelay: a delay of
			// 0.5 gives a 1.2s wait, and a delay of 2 gives a 2s wait.
			if (lastAnimationDelay > startDelay)
			{
				yield return new WaitForSeconds(lastAnimationDelay);
			}
			else
			{
				yield return new WaitForSeconds(startDelay);
			}
			
			while (isRunning)
			{
				// While paused, the loop polls every pauseDelay seconds without making a move.
				if (isPaused)
				{
					yield return new WaitForSeconds(pauseDelay);
				}
				else
				{
					if (myBoard == null)
					{
						yield break;
					}
					
					bool moveDone = false;

					// Moves are tried in priority order: tableau to foundation, discard to
					// foundation or tableau, draw one card, then reset the draw pile. Only the
					// first move that succeeds runs in a pass.
					if (DoTableuMove())
					{
						moveDone = true;
						yield return new WaitForSeconds(cardTapDelay);
					}
					else if (DoDeckDiscardMove())
					{
						moveDone = true;
						yield return new WaitForSeconds(cardTapDelay);
					}
					else if (DoDeckDrawMove())
					{
						moveDone = true;
						yield return new WaitForSeconds(deckDrawDelay);
					}
					else if (DoDeckDrawResetMove())
					{
						moveDone = true;
						yield return new WaitForSeconds(deckResetDelay);
					}

					if (!moveDone)
					{
						// No move applies, so auto-win ends by itself.
						isRunning = false;
						yield break;
					}
				}
			}
		}

		/// <summary>
		/// Scans the tableau piles in order and taps the first top card that any foundation
		/// accepts. CanAddCards only decides whether to act; the CardTap payload itself names no
		/// destination.
		/// </summary>
		bool DoTableuMove()
		{
			List<Pile> tabs = myBoard.boardController.boardState.GetTableauPiles();
			List<Pile> foundations = myBoard.boardController.boardState.GetFoundations();

			foreach (Pile tab in tabs)
			{
				Card card = tab.GetLastCard();
				if (card != null)
				{
					foreach (Pile foundation in foundations)
					{
						if (myBoard.boardController.cardRules.CanAddCards(new List<Card> { card }, tab, foundation))
						{
							myBoard.ProcessMovePayload(MovePayload.CardTap(card));
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// The top discard card is tapped if any foundation accepts it, and otherwise if any
		/// tableau pile does. The tap payload sets no destination, so the actual target is not
		/// chosen here.
		/// </summary>
		bool DoDeckDiscardMove()
		{
			List<Pile> tabs = myBoard.boardController.boardState.GetTableauPiles();
			List<Pile> foundations = myBoard.boardController.boardState.GetFoundations();
			Pile deck = myBoard.boardController.boardState.GetDiscardPile();
			Card card = deck.GetLastCard();
			if (card != null)
			{
				foreach (Pile foundation in foundations)
				{
					if (myBoard.boardController.cardRules.CanAddCards(new List<Card> { card }, deck, foundation))
					{
						myBoard.ProcessMovePayload(MovePayload.CardTap(card));
						return true;
					}
				}

				foreach (Pile tab in tabs)
				{
					if (myBoard.boardController.cardRules.CanAddCards(new List<Card> { card }, deck, tab))
					{
						myBoard.ProcessMovePayload(MovePayload.CardTap(card));
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Draws by simulating a click on the view of the top draw-pile card. It fails only when
		/// the pile is empty or that card has no view.
		/// </summary>
		bool DoDeckDrawMove()
		{
			Pile deck = myBoard.boardController.boardState.GetDrawPile();
			Card card = deck.GetLastCard();
			if (card != null)
			{
				CardView cardView = myBoardView.GetCardView(card);
				if (cardView != null)
				{
					cardView.cardViewInput.ForceTouchTriggered(false);
					cardView.cardViewInput.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Cards are still in the draw pile here only when DoDeckDrawMove found no view for the top
		/// card, and that case is logged as an error. With an empty pile it clicks the draw-deck
		/// input taken at StartGame, and it fails if no input was found.
		/// </summary>
		bool DoDeckDrawResetMove()
		{
			Pile deck = myBoard.boardController.boardState.GetDrawPile();
			Card card = deck.GetLastCard();
			
			if (card == null)
			{
				if (drawDeckInput != null)
				{
					drawDeckInput.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
					return true;
				}
			}
			else
			{
				Debug.LogError("Oups! Something went wrong - trying to do deck draw reset move when there are cards left in pile!");
			}

			return false;
		}

		/// <summary>
		/// Stops the coroutine and removes this component from both the board bus and the global
		/// bus.
		/// </summary>
		protected override void CustomRelease()
		{
			StopAutoWin();
			if (myBoard != null && myBoard.myBus != null)
			{
				myBoard.myBus.RemoveAllListeners(this);
			}

			EventBus.Instance.RemoveAllListeners(this);
		}

		/// <summary>
		/// Runs in debug builds only. A looping sequence makes one foundation move every 0.2s and
		/// kills itself from inside its callback once a move fails.
		/// </summary>
		public void FillFoundations()
		{
			if (!Debug.isDebugBuild)
			{
				return;
			}
			
			fillFoundationsRunning = true;
			Sequence fillFoundationsLoop = DOTween.Sequence();

			fillFoundationsLoop.OnStart(delegate
			{
				myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.Cards, this);
			});
			fillFoundationsLoop.AppendCallback(delegate
			{
				bool moveDone = DoFillFoundationMove();
				
				if (!moveDone)
				{
					fillFoundationsLoop.Kill(false);
				}
			});
			fillFoundationsLoop.AppendInterval(0.2f);
			
			fillFoundationsLoop.SetLoops(-1);
			fillFoundationsLoop.Play();
		}

		/// <summary>
		/// Each call handles only the first foundation that is not yet full. Its next card is the
		/// same suit one value higher, or the Ace of the foundation's suit when the foundation is
		/// empty. For example, a foundation topped by the 5 of hearts asks for the 6 of hearts.
		/// </summary>
		private bool DoFillFoundationMove()
		{
			List<Pile> foundations = myBoard.boardController.boardState.GetFoundations();
			foreach (Pile foundation in foundations)
			{
				if (foundation.cards.Count < PlayingCard.Values.Length)
				{
					Card card = foundation.GetLastCard();
					PlayingCard pc;
					if (card != null)
					{
						PlayingCard foundationCard = card.AsPlayingCard;
						pc = new PlayingCard(myBoard, foundationCard.suit, foundationCard.value + 1);
					}
					else
					{
						pc = new PlayingCard(myBoard, ((Pile.Foundation)foundation).suit, PlayingCard.Value.Ace);
					}

					// The new PlayingCard serves only as a key for finding the board's own
					// instance of that card.
					pc = myBoard.boardController.boardState.GetCard(pc).AsPlayingCard;

					MovePayload payload = MovePayload.ObjectPool.Get<MovePayload>();
					payload.cards = new List<Card> { pc };
					payload.source = myBoard.boardController.boardState.GetPileForCard(pc);
					payload.destination = foundation;
					payload.sourceCardIndex = payload.source.GetCardIndex(payload.cards[0]);
					// The destination index equals the current count, so the card is placed one
					// past the current top card.
					payload.destinationCardIndex = payload.destination.cards.Count;
					payload.moveCardSource = MovePayload.Source.AutoEnd;
					payload.moveCardType = MovePayload.Type.PileToPile;
					return myBoard.ProcessMovePayload(payload);
				}
			}

			return false;
		}
	}
}
