/*
 * Picks and applies the card for a Magic action while the dashboard's "magic_discover" event is
 * active, and falls back to the base behavior otherwise. The constructor sets up event-bus
 * listeners that cache the events manager and track whether the detective intro screen is open,
 * then publishes itself as a provider. When a Magic action arrives and the event is live, the
 * player's Magic balance is checked, the action is parked in actionEvent and a
 * DetectiveMagicScreen is opened. The user's pick comes back through
 * UserMagicForCardSelectedByUser and GetCardForMagic serves it until the move animation clears it.
 * GetCardsForMagic scores the tableau's blocked cards in eight steps and returns up to three
 * candidates with their scores.
 */
namespace Jalbelio.BoardV2.Magic
{
	using System.Collections.Generic;
	using System.Linq;

	using DG.Tweening;

	using Jalbelio.Currencies;
	using static Jalbelio.Currencies.Currency;
	using Jalbelio.DashboardEvents;
	using Jalbelio.Events;
	using static Jalbelio.Events.StickyChannel;
	using Jalbelio.Navigation;
	using static Jalbelio.Navigation.Manager;
	using static Jalbelio.Tower.TowerNavigationChannel;
	using UnityEngine;
	using Logger = global::Logger;

	using Object = System.Object;

	/// <summary>
	/// Each override defers to the base class whenever IsDetectiveMagicActive is false, so the
	/// event-specific paths run only while the event is live or forced on in a debug build.
	/// </summary>
	public class MagicManagerAndEventsBoardV2 : MagicManagerBoardV2
	{
		/// <summary>
		/// Card chosen on the detective screen; it is set only by UserMagicForCardSelectedByUser
		/// and cleared in AtAnimationFinished, so it applies to a single magic move.
		/// </summary>
		private Card cardSelectedByUser;
		private DashboardEventsManager eventsManager;
		/// <summary>
		/// Magic action held while the detective screen is open; its animation style and consume
		/// flag are replayed once the user picks a card.
		/// </summary>
		private BoardV2Channel.MagicActionEvent actionEvent;
		/// <summary>
		/// True between the AutoOpen and AutoClose of the detective FTUE screen; it delays opening
		/// the detective screen by half a second.
		/// </summary>
		private bool detectiveMagicFTUEOpened = false;

		//debug scenario to allow force event active
		private bool debugDetectiveMagic = false;

		/// <summary>
		/// Point values of the scoring rules; DoStep_1 through DoStep_7 add the same amounts as
		/// literals, and rule 5 gives 2 points per follow-up card for at most 3 cards.
		/// </summary>
		public const int rule_1_points = 5;
		public const int rule_2_points = 2;
		public const int rule_3_points = 4;
		public const int rule_4_points = 4;
		public const int rule_5_points = 2;
		public const int rule_5_max_cards_send = 3;
		public const int rule_6_points = 1;
		public const int rule_7_points = 1;

		// Public API
		public MagicManagerAndEventsBoardV2(SolitaireBoardModel boardModel) : base(boardModel)
		{
			// Caches the events manager when its provider publishes; until then eventsManager
			// stays null and the event counts as inactive.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this,
				e => eventsManager = e.instance);

			EventBus.Instance.AddListener<NavigationChannel.AutoOpen>(this, e =>
			{
				// Screens are matched by type name, so any screen class with the same name also
				// counts.
				if (e.screen.GetType().Name == typeof(DetectiveMagicFTUEScreen).Name)
				{
					detectiveMagicFTUEOpened = true;
				}
			});

			EventBus.Instance.AddListener<NavigationChannel.AutoClose>(this, e =>
			{
				if (e.sender.GetType().Name == typeof(DetectiveMagicFTUEScreen).Name)
				{
					this.detectiveMagicFTUEOpened = false;
				}
			});
			
			// Announces this instance so other listeners can get hold of it.
			EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<MagicManagerAndEventsBoardV2>(this));
		}

		public void ForceSetDetectiveMagicEventAction()
		{
			// Outside debug builds the call has no effect.
			if (Debug.isDebugBuild)
			{
				debugDetectiveMagic = true;
			}
		}
		
		// Override Functions
		protected override void AtMagicActionEvent(BoardV2Channel.MagicActionEvent e)
		{
			if (!IsDetectiveMagicActive())
			{
				base.AtMagicActionEvent(e);
			}
			else
			{
				// The currency check answers through this callback, and the rest of the detective
				// flow runs inside it.
				CurrenciesChannel.UserHasCurrency fn = hasMagic =>
				{
					if (hasMagic)
					{
						// With fewer than two face-down tableau cards the detective screen is
						// skipped and the base class handles the action.
						if (NumberOfFaceDownCards() >= 2)
						{
							// Kept for UserMagicForCardSelectedByUser, which replays it once the
							// player picks a card.
							this.actionEvent = e;

							Sequence seq = DOTween.Sequence();
							// Waits 0.5 s while the FTUE screen is up and opens at once otherwise.
							seq.AppendInterval(detectiveMagicFTUEOpened ? 0.5f : 0);
							seq.AppendCallback(() =>
							{
								EventBus.Instance.Publish(new NavigationChannel.Open(
									new DetectiveMagicScreen(ScreenType.Modal)));
							});
							seq.Play();
						}
						else
						{
							base.AtMagicActionEvent(e);
						}
					}
					else
					{
						// Without Magic the action is dropped after logging.
						Logger.Warn("AtMagicActionEvent did nothing!");
					}
				};

				EventBus.Instance.Publish(new CurrenciesChannel.CheckAvailableCurrency<Magic>(fn));
			}
		}

		protected override Card GetCardForMagic()
		{
			if (!IsDetectiveMagicActive())
			{
				return base.GetCardForMagic();
			}
			else
			{
				// A null selection falls back to the base choice, for example when the action went
				// straight to the base because fewer than two cards were face down.
				if (cardSelectedByUser == null)
				{
					return base.GetCardForMagic();
				}

				return cardSelectedByUser;
			}
		}

		protected override void AtAnimationFinished(MovePayload movePayload)
		{
			// Clearing both here means a later UserMagicForCardSelectedByUser call does nothing
			// until a new action is parked.
			actionEvent = null;
			cardSelectedByUser = null;
			base.AtAnimationFinished(movePayload);
		}

		protected override void AtValidMove(MovePayload movePayload)
		{
			// Only the local player's board changes the currency.
			if (!myBoard.player.isLocalPlayer)
			{
				return;
			}

			if (movePayload.moveCardSource == MovePayload.Source.PlayerInput &&
			    movePayload.moveCardType == MovePayload.Type.Magic)
			{
				var manager = GetDetectiveMagicManager();

				// During the FTUE (popup seen, not yet complete) the first magic move completes it
				// and only refreshes the displayed balance with the current amount instead of
				// spending one.
				if (manager != null && manager.HasSeenFTUEPopup() && !manager.IsFTUEComplete())
				{
					manager.MarkFTUEComplete();
					EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Magic>(
						(magic, timestamp) =>
						{
							// magic reward
							EventBus.Instance.Publish(
								new CurrenciesChannel.CurrencyQuantityVisualUpdate<Magic>(magic, magic,
									CurrencyUpdateSource.FTUEReward)
							);
						}));
				}
				else
				{
					// Every other player-input magic move spends one Magic.
					EventBus.Instance.Publish(
						new CurrenciesChannel.UpdateCurrencyQuantity<Magic>(-1, CurrencyUpdateSource.InGame, null));
				}
			}
		}

		protected override void SendMagicPayload(bool freeMagic, float startDelay)
		{
			MovePayload magicPayload = null;

			if (freeMagic)
			{
				magicPayload = MovePayload.FreeMagic();
			}
			else
			{
				magicPayload = MovePayload.Magic();
			}

			var manager = GetDetectiveMagicManager();

			// Input stays unlocked while the FTUE is in progress; otherwise all items are locked
			// with this payload.
			if (manager != null && manager.HasSeenFTUEPopup() && !manager.IsFTUEComplete())
			{
			}
			else
			{
				myBoard.managers.inputBlocker.LockAllItems(magicPayload);
			}

			magicPayload.animationStartDelay = startDelay;
			myBoard.ProcessMovePayload(magicPayload);
		}

		public void UserMagicForCardSelectedByUser(Card card)
		{
			// Ignored unless a magic action is pending, so a pick that arrives after the animation
			// has finished has no effect.
			if (card != null && actionEvent != null)
			{
				cardSelectedByUser = card;
				// Uses zero start delay; the card stored here is what GetCardForMagic returns
				// while the event stays active.
				UseMagic(actionEvent.magicAnimationStyle, actionEvent.doNotConsumeMagic, 0);
			}
		}

		// Private Functions
		private DetectiveMagicEventManager GetDetectiveMagicManager()
		{
			// Returns null when the events manager has not arrived or nothing is registered under
			// "magic_discover"; the cast assumes that key maps to a DetectiveMagicEventManager.
			if (eventsManager != null)
			{
				IDashboardEventInternalManager manager = eventsManager.GetEventInternalManager("magic_discover");
				if (manager != null)
				{
					var detectiveManager = (DetectiveMagicEventManager) manager;
					return detectiveManager;
				}
			}

			return null;
		}

		private bool IsDetectiveMagicActive()
		{
			// The debug flag can only have been set in a debug build, and this check tests the
			// build again.
			if (Debug.isDebugBuild && debugDetectiveMagic)
			{
				return true;
			}

			bool result = false;

			// The event is live only when there is an active event, its status is Active and its
			// functionality bundle is "magic_discover".
			if (eventsManager != null && eventsManager.GetActiveEvent() != null
			                          && eventsManager.GetActiveEventStatus() == DashboardEvent.Status.Active &&
			                          eventsManager.GetActiveEvent().functionalityBundle == "magic_discover")
			{
				result = true;
			}

			return result;
		}

		private int NumberOfFaceDownCards()
		{
			return myBoard.boardController.boardState.TableauCardCount(Card.Face.Down);
		}

		/// <summary>
		/// The strict comparison keeps the first card found on equal values, and a pile with no
		/// face-up cards gives null. For values 9, 4, 4 the first 4 is returned.
		/// </summary>
		private Card GetLowestFaceUpCardInPile(Pile pile)
		{
			Card lowestCard = null;
			List<Card> cardsUp = pile.GetCards(Card.Face.Up);

			foreach (Card card in cardsUp)
			{
				if (lowestCard == null)
				{
					lowestCard = card;
				}
				else if ((int) lowestCard.AsPlayingCard.value > (int) card.AsPlayingCard.value)
				{
					lowestCard = card;
				}
			}

			return lowestCard;
		}

		/// <summary>
		/// Same scan over face-down cards; step 6 uses it.
		/// </summary>
		private Card GetLowestFaceDownCardInPile(Pile pile)
		{
			Card lowestCard = null;
			List<Card> cardsDown = pile.GetCards(Card.Face.Down);

			foreach (Card card in cardsDown)
			{
				if (lowestCard == null)
				{
					lowestCard = card;
				}
				else if ((int) lowestCard.AsPlayingCard.value > (int) card.AsPlayingCard.value)
				{
					lowestCard = card;
				}
			}

			return lowestCard;
		}
		
		/// <summary>
		/// Mirror of the lowest search: strict greater-than, the first card wins ties, and null
		/// comes back when nothing is face up.
		/// </summary>
		private Card GetHighestFaceUpCardInPile(Pile pile)
		{
			Card highestCard = null;
			List<Card> cardsUp = pile.GetCards(Card.Face.Up);

			foreach (Card card in cardsUp)
			{
				if (highestCard == null)
				{
					highestCard = card;
				}
				else if ((int) highestCard.AsPlayingCard.value < (int) card.AsPlayingCard.value)
				{
					highestCard = card;
				}
			}

			return highestCard;
		}

		/// <summary>
		/// Piles are measured by their GetBlockedCards count. The first pass finds the largest
		/// count and the second keeps every pile that reaches it, so tied piles all come back:
		/// counts 3, 5, 5 return both 5-piles, and an empty tableau gives an empty list.
		/// </summary>
		private List<Pile> GetPilesWithMostFaceDownCards()
		{
			Pile mostFaceDownPile = null;

			List<Pile> result = new List<Pile>();

			foreach (Pile pile in myBoard.boardController.boardState.GetTableauPiles())
			{
				if (mostFaceDownPile == null || mostFaceDownPile.GetBlockedCards().Count < pile.GetBlockedCards().Count)
				{
					mostFaceDownPile = pile;
				}
			}

			if (mostFaceDownPile != null)
			{
				foreach (Pile pile in myBoard.boardController.boardState.GetTableauPiles())
				{
					if (mostFaceDownPile.GetBlockedCards().Count <= pile.GetBlockedCards().Count)
					{
						result.Add(pile);
					}
				}
			}


			return result;
		}


		// Main Algorithm

		public Dictionary<Card, int> GetCardsForMagic()
		{
			// The result holds at most three cards mapped to their final scores: the two
			// lowest-valued candidates plus the step 8 pick.
			Dictionary<Card, int> cardsForMagic = new Dictionary<Card, int>();

			// Candidates are the tableau's blocked cards, each starting at 0.
			Dictionary<Card, int> cardValues = GetDefaultCardValues();
			KlondikeCardRules cardRules = (KlondikeCardRules) myBoard.boardController.cardRules;

			Card firstCardForMagic = null;
			Card secondCardForMagic = null;
			Card thirdCardForMagic = null;

			// The first and second cards are picked by card value before any scoring, so their
			// scores are reported but play no part in choosing them.
			List<Card> firstAndSecond = GetFirstAndSecondCardForMagic(ref cardValues);

			if (firstAndSecond.Count > 0)
			{
				firstCardForMagic = firstAndSecond[0];
			}

			if (firstAndSecond.Count > 1)
			{
				secondCardForMagic = firstAndSecond[1];
			}

			// The steps run in this order because step 3 rewards exactly the total of 7 that steps
			// 1 and 2 can produce together (5 + 2); moving step 3 would change which cards get the
			// bonus.
			DoStep_1_ForMagic(ref cardValues);

			DoStep_2_ForMagic(ref cardValues);

			DoStep_3_ForMagic(ref cardValues);

			DoStep_4_ForMagic(ref cardValues);

			DoStep_5_ForMagic(ref cardValues);

			DoStep_6_ForMagic(ref cardValues);

			DoStep_7_ForMagic(ref cardValues);

			// Through ref, step 8 replaces cardValues with a score-sorted copy; the lookups below
			// still work because the keys are the same.
			thirdCardForMagic = DoStep_8_ForMagic(ref cardValues, firstAndSecond);

			// Step 8 skips the first and second cards, so these Add calls never hit a duplicate
			// key.
			if (firstCardForMagic != null && cardValues.ContainsKey(firstCardForMagic))
			{
				cardsForMagic.Add(firstCardForMagic, cardValues[firstCardForMagic]);
			}

			if (secondCardForMagic != null && cardValues.ContainsKey(secondCardForMagic))
			{
				cardsForMagic.Add(secondCardForMagic, cardValues[secondCardForMagic]);
			}

			if (thirdCardForMagic != null && cardValues.ContainsKey(thirdCardForMagic))
			{
				cardsForMagic.Add(thirdCardForMagic, cardValues[thirdCardForMagic]);
			}

			return cardsForMagic;
		}

		/// <summary>
		/// Picks the lowest-valued candidate that has a playing card, then the lowest-valued one
		/// whose AsPlayingCard differs from it; ties go to the first key enumerated. Returns an
		/// empty list when no candidate has a playing card, and a single card when no second
		/// exists.
		/// </summary>
		public List<Card> GetFirstAndSecondCardForMagic(ref Dictionary<Card, int> cardValues)
		{
			List<Card> cardsForMagic = new List<Card>();

			// select the first card which has the minimum value;
			Card firstCardForMagic = null;

			Card secondCardForMagic = null;

			foreach (Card card in cardValues.Keys)
			{
				if (card.AsPlayingCard == null)
				{
					continue;
				}

				if (firstCardForMagic == null)
				{
					firstCardForMagic = card;
				}
				else if ((int) firstCardForMagic.AsPlayingCard.value > (int) card.AsPlayingCard.value)
				{
					firstCardForMagic = card;
				}
			}

			if (firstCardForMagic == null)
			{
				return cardsForMagic;
			}

			// select the second card which has the minimum value but is not the first card
			foreach (Card card in cardValues.Keys)
			{
				// Cards are told apart by their AsPlayingCard, so any other key sharing the first
				// card's playing card is also skipped.
				if (firstCardForMagic.AsPlayingCard != card.AsPlayingCard)
				{
					if (secondCardForMagic == null)
					{
						secondCardForMagic = card;
					}
					else if ((int) secondCardForMagic.AsPlayingCard.value > (int) card.AsPlayingCard.value)
					{
						if (card.AsPlayingCard == null)
						{
							continue;
						}

						secondCardForMagic = card;
					}
				}
			}

			if (firstCardForMagic != null)
			{
				cardsForMagic.Add(firstCardForMagic);
			}

			if (secondCardForMagic != null)
			{
				cardsForMagic.Add(secondCardForMagic);
			}

			return cardsForMagic;
		}

		/// <summary>
		/// Gathers the blocked cards of every tableau pile; a card reported more than once is added
		/// once.
		/// </summary>
		public Dictionary<Card, int> GetDefaultCardValues()
		{
			Dictionary<Card, int> cardValues = new Dictionary<Card, int>();
			List<Pile> piles = myBoard.boardController.boardState.GetTableauPiles();

			foreach (Pile pile in piles)
			{
				List<Card> cards = pile.GetBlockedCards();

				foreach (Card card in cards)
				{
					if (!cardValues.ContainsKey(card))
					{
						cardValues.Add(card, 0);
					}
				}
			}

			return cardValues;
		}

		/// <summary>
		/// Step 1: a candidate earns 5, once, if it can be placed on the lowest-valued face-up card
		/// of any tableau pile, however many piles allow it.
		/// </summary>
		public void DoStep_1_ForMagic(ref Dictionary<Card, int> cardValues)
		{
			KlondikeCardRules cardRules = (KlondikeCardRules) myBoard.boardController.cardRules;
			List<Card> cards = new List<Card>(cardValues.Keys);
			List<Card> cardsRewarded = new List<Card>();

			foreach (Card sourceCard in cards)
			{
				foreach (Pile pile in myBoard.boardController.boardState.GetTableauPiles())
				{
					Card lowestCard = GetLowestFaceUpCardInPile(pile);

					if (lowestCard != null && cardRules.CanPlaceCardOverCard(sourceCard,
						    lowestCard))
					{
						if (!cardsRewarded.Contains(sourceCard))
						{
							cardValues[sourceCard] += 5;
							cardsRewarded.Add(sourceCard);
						}
					}
				}
			}
			
			cardsRewarded.Clear();
		}

		/// <summary>
		/// Step 2: a candidate earns 2, once, if the highest-valued face-up card of some tableau
		/// pile could be placed on it.
		/// </summary>
		public void DoStep_2_ForMagic(ref Dictionary<Card, int> cardValues)
		{
			KlondikeCardRules cardRules = (KlondikeCardRules) myBoard.boardController.cardRules;
			List<Card> cards = new List<Card>(cardValues.Keys);
			var cardsRewarded = new List<Card>();
			
			foreach (Card destinationCard in cards)
			{
				foreach (Pile pile in myBoard.boardController.boardState.GetTableauPiles())
				{
					Card highestCard = GetHighestFaceUpCardInPile(pile);

					if (highestCard != null && cardRules.CanPlaceCardOverCard(highestCard, destinationCard))
					{
						if (!cardsRewarded.Contains(destinationCard))
						{
							cardValues[destinationCard] += 2;
							cardsRewarded.Add(destinationCard);
						}
					}
				}
			}
			
			cardsRewarded.Clear();
		}

		/// <summary>
		/// Step 3: run after steps 1 and 2 as GetCardsForMagic does, only a card that earned both
		/// reaches exactly 7, so 0 + 5 + 2 becomes 11. Returns the cards that got the bonus.
		/// </summary>
		public List<Card> DoStep_3_ForMagic(ref Dictionary<Card, int> cardValues)
		{
			List<Card> currentKeys = new List<Card>(cardValues.Keys);
			List<Card> bonusCards = new List<Card>();

			foreach (Card key in currentKeys)
			{
				if (cardValues[key] == 7)
				{
					if (!bonusCards.Contains(key))
					{
						cardValues[key] += 4;
						bonusCards.Add(key);
					}
				}
			}

			return bonusCards;
		}

		/// <summary>
		/// Step 4: the candidate's face is set to Up only for the foundation test and restored
		/// afterwards, so the real card is left as it was; it earns 4, once, if any foundation
		/// accepts it from its source pile.
		/// </summary>
		public void DoStep_4_ForMagic(ref Dictionary<Card, int> cardValues)
		{
			List<Card> currentKeys = new List<Card>(cardValues.Keys);
			var cardsRewarded = new List<Card>();
			
			foreach (Card key in currentKeys)
			{
				List<Pile> foundations = myBoard.boardController.boardState.GetFoundations();
				var oldFace = key.face;
				key.face = Card.Face.Up;
				foreach (Pile pile in foundations)
				{
					if (myBoard.boardController.cardRules.CanAddCards(new List<Card> {key},
						    GetSourcePileForMagicCard(key), pile))
					{
						if (!cardsRewarded.Contains(key))
						{
							cardValues[key] += 4;
							cardsRewarded.Add(key);
						}
					}
				}
				key.face = oldFace;
			}
			
			cardsRewarded.Clear();
		}

		/// <summary>
		/// Step 5: collects the candidates a foundation would accept (face temporarily up, as in
		/// step 4), then simulates each one on a cloned board to count how many follow-up cards
		/// would reach the foundations.
		/// </summary>
		public void DoStep_5_ForMagic(ref Dictionary<Card, int> cardValues)
		{
			List<Card> cardsPossibilityDestinations = new List<Card>();
			List<Card> currentKeys = new List<Card>(cardValues.Keys);
			
			foreach (Card key in currentKeys)
			{
				List<Pile> foundations = myBoard.boardController.boardState.GetFoundations();
				var oldFace = key.face;
				key.face = Card.Face.Up;
				foreach (Pile pile in foundations)
				{
					if (myBoard.boardController.cardRules.CanAddCards(new List<Card> {key},
						    GetSourcePileForMagicCard(key), pile))
					{
						cardsPossibilityDestinations.Add(key);
					}
				}
				key.face = oldFace;
			}

			// Tableau top cards that are already playable to a foundation become the ignore list,
			// so the chain does not count moves that are available without the magic card.
			List<Card> cardAlreadyInFoundations = GetCardsThatCanBeSendToFoundationByDefault(myBoard.boardController.boardState);
			
			if (cardsPossibilityDestinations != null && cardsPossibilityDestinations.Count > 0)
			{
				foreach (Card card in cardsPossibilityDestinations)
				{
					int cardsSend = 0;

					// A fresh clone for each candidate keeps one simulation from seeing another's
					// moves.
					BoardState cloneBoard = myBoard.boardController.boardState.Clone();
					
					// At most 4 cards are moved in total, counting the candidate itself.
					TryToMoveCardToFoundation(card, cloneBoard, 4, cardAlreadyInFoundations, true,
						ref cardsSend);
					// The candidate's own move is taken off the count, then each remaining card
					// scores 2, capped at 6. Example: hearts 4, 5 and 6 sent gives 3, then 2, then
					// +4.
					cardsSend = Mathf.Max(0, cardsSend - 1);
					Logger.Info("Rule 5 " + card.AsPlayingCard.value + card.AsPlayingCard.suit + " => cardsSendAfter: " + cardsSend);

					cardValues[card] += Mathf.Min(6, cardsSend * 2);
				}
			}
			else
			{
			}
		}

		/// <summary>
		/// Step 6: a candidate earns 1 if it is the lowest-valued face-down card of its source
		/// pile.
		/// </summary>
		public void DoStep_6_ForMagic(ref Dictionary<Card, int> cardValues)
		{
			List<Card> currentKeys = new List<Card>(cardValues.Keys);
			List<Card> cardsRewarded = new List<Card>();
			
			
			foreach (Card key in currentKeys)
			{
				Pile pile = GetSourcePileForMagicCard(key);
				Card lowestCard = GetLowestFaceDownCardInPile(pile);

				if (lowestCard == key)
				{
					if (!cardsRewarded.Contains(key))
					{
						cardValues[key] += 1;
						cardsRewarded.Add(key);
					}
				}
			}
			
			cardsRewarded.Clear();
		}

		/// <summary>
		/// Step 7: a candidate earns 1 if its source pile is among those with the most blocked
		/// cards.
		/// </summary>
		public void DoStep_7_ForMagic(ref Dictionary<Card, int> cardValues)
		{
			List<Card> currentKeys = new List<Card>(cardValues.Keys);
			List<Pile> pilesWithRevealPotential = GetPilesWithMostFaceDownCards();
			List<Card> cardsRewarded = new List<Card>();

			foreach (Card key in currentKeys)
			{
				Pile pile = GetSourcePileForMagicCard(key);

				if (pilesWithRevealPotential.Contains(pile))
				{
					if (!cardsRewarded.Contains(key))
					{
						cardValues[key] += 1;
						cardsRewarded.Add(key);
					}
				}
			}
			
			cardsRewarded.Clear();
		}

		/// <summary>
		/// Step 8: sorts by score, highest first, keeps the first card not in firstAndSecond, and
		/// replaces it only with a later card of at least its score and a lower value. Because
		/// later entries never score higher, the pick is the lowest-valued card among the
		/// top-scored ones: A 11 (value 5), B 11 (value 3), C 7 (value 1) gives B. Returns null
		/// when every candidate is excluded. Relies on the dictionary keeping the order
		/// ToDictionary built.
		/// </summary>
		public Card DoStep_8_ForMagic(ref Dictionary<Card, int> cardValues,
			List<Card> firstAndSecond)
		{
			// order cards by its rating
			cardValues =
				cardValues.OrderByDescending(x => x.Value)
					.ToDictionary(x => x.Key, x => x.Value);

			// select first card with higher priority but avoiding the first and second cards
			KeyValuePair<Card, int> minimumCard =
				new KeyValuePair<Card, int>(null, 0);

			for (int i = 0; i < cardValues.Count; i++)
			{
				KeyValuePair<Card, int> card = cardValues.ElementAt(i);

				if (firstAndSecond.Contains(card.Key))
				{
					continue;
				}

				if (minimumCard.Key == null)
				{
					minimumCard = card;
				}
				else if (minimumCard.Value <= card.Value &&
				         (int) minimumCard.Key.AsPlayingCard.value > (int) card.Key.AsPlayingCard.value)
				{
					minimumCard = card;
				}
			}

			return minimumCard.Key;
		}


		//Utils

		private void TryToMoveCardToFoundation(Card card, BoardState boardState, int maxCardsToFoundation,
			List<Card> cardThatCanBeSendToFoundation, bool cardForMagic, ref int noOfCardsSendToFoundation)
		{
			// The counter is shared by ref across every branch of the recursion, so the limit caps
			// the total rather than each chain.
			if (maxCardsToFoundation == noOfCardsSendToFoundation)
			{
				return;
			}

			Card cardAbove = null;

			// The magic card itself never branches to the card above it; only cards reached
			// through the chain do.
			if (!cardForMagic)
			{
				cardAbove = GetNextCardInPile(card, boardState);
			}

			if (MoveCardToFoundation(card, boardState))
			{
				// This snapshot is taken right after the move, so the card-above branch starts
				// from the same point as the next-card branch and not from the board that branch
				// leaves behind.
				BoardState cloneOldBoardState = boardState.Clone();

				noOfCardsSendToFoundation++;

				// Next in the chain is a face-up tableau top card of the same suit, one value
				// higher.
				Card nextCard = GetNextFoundationCardForCard(card, boardState, cardThatCanBeSendToFoundation);

				if (nextCard != null)
				{
					TryToMoveCardToFoundation(nextCard, boardState, maxCardsToFoundation,
						cardThatCanBeSendToFoundation, false, ref noOfCardsSendToFoundation);
				}

				if (!cardForMagic && cardAbove != null)
				{
					TryToMoveCardToFoundation(cardAbove, cloneOldBoardState, maxCardsToFoundation,
						cardThatCanBeSendToFoundation, false, ref noOfCardsSendToFoundation);
				}
			}
		}

		/// <summary>
		/// Moves the card into the first foundation the rules accept, working on boardState's own
		/// card and pile objects; returns false when the card has no pile in this state or no
		/// foundation takes it.
		/// </summary>
		private bool MoveCardToFoundation(Card card, BoardState boardState)
		{
			Pile sourcePile = boardState.GetPileForCard(card);
			Pile destinationPile = null;

			List<Pile> foundations = boardState.GetFoundations();
			foreach (Pile pile in foundations)
			{
				if (myBoard.boardController.cardRules.CanAddCards(new List<Card> {card},
					    sourcePile, pile))
				{
					destinationPile = pile;
					break;
				}
			}

			if (sourcePile != null && destinationPile != null)
			{
				var foundationCard = boardState.GetCard(card);
				var sourcePileState = boardState.GetPile(sourcePile);
				var destinationPileState = boardState.GetPile(destinationPile);
				
				destinationPileState.AddCard(foundationCard);
				sourcePileState.RemoveCard(foundationCard);
				
				return true;
			}

			return false;
		}

		private Card GetNextFoundationCardForCard(Card card, BoardState boardState, List<Card> cardsToIgnore)
		{
			// Cards on the ignore list are mapped to this state's instances, so Contains compares
			// objects from the same board.
			List<Card> cardsToIgnoreClone = new List<Card>();

			foreach (Card item in cardsToIgnore)
			{
				cardsToIgnoreClone.Add(boardState.GetCard(item));
			}

			List<Pile> piles = boardState.GetTableauPiles();

			foreach (Pile pile in piles)
			{
				var lastCard = pile.GetLastCard();

				if (lastCard != null && lastCard.face == Card.Face.Up && lastCard.AsPlayingCard != null)
				{
					// Example: after hearts 4 moves, an exposed hearts 5 on any tableau pile is
					// returned.
					if (card.AsPlayingCard.value == lastCard.AsPlayingCard.value - 1 &&
					    card.AsPlayingCard.suit == lastCard.AsPlayingCard.suit &&
					    !cardsToIgnoreClone.Contains(lastCard))
					{
						return lastCard;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Lists the tableau top cards that some foundation accepts right now.
		/// </summary>
		private List<Card> GetCardsThatCanBeSendToFoundationByDefault(BoardState boardState)
		{
			List<Card> result = new List<Card>();
			List<Pile> piles = boardState.GetTableauPiles();

			foreach (Pile pile in piles)
			{
				var lastCard = pile.GetLastCard();

				if (lastCard != null)
				{
					Pile sourcePile = boardState.GetPileForCard(lastCard);
					Pile destinationPile = null;

					List<Pile> foundations = boardState.GetFoundations();
					foreach (Pile p in foundations)
					{
						if (myBoard.boardController.cardRules.CanAddCards(new List<Card> {lastCard},
							    sourcePile, p))
						{
							destinationPile = p;
							break;
						}
					}

					if (sourcePile != null && destinationPile != null)
					{
						result.Add(lastCard);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the card that GetCardAbove reports, only for tableau piles and only when it is
		/// face up; otherwise null, including for a null card.
		/// </summary>
		private Card GetNextCardInPile(Card card, BoardState boardState)
		{
			Card nextCard = null;

			if (card != null)
			{
				Pile pile = boardState.GetPileForCard(card);

				if (pile != null && pile.type == Pile.Type.Tableau)
				{
					Card cardAbove = pile.GetCardAbove(card);

					if (cardAbove != null && cardAbove.face == Card.Face.Up)
					{
						nextCard = cardAbove;
					}
				}
			}

			return nextCard;
		}

		/// <summary>
		/// Logs each card as its value and suit with its score, prefixed by the step label.
		/// </summary>
		private void PrintCardsDictionary(string step, Dictionary<Card, int> cardValues)
		{
			string result = string.Empty;
			List<Card> keys = new List<Card>(cardValues.Keys);

			foreach (Card key in keys)
			{
				result += (" c: " + key.AsPlayingCard.value + key.AsPlayingCard.suit + " v: " +
				           cardValues[key] + " | ");
			}

			Logger.Info(step + result);
		}
	};
}
