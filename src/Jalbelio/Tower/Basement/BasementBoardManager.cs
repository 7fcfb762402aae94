/*
 * Connects the basement event to solitaire move processing. As a validator it gives each light
 * card a type and value when the card is turned face up. As a move listener it reacts to the
 * stages of each move that is not a hint. When a light card is revealed, a follow-up LightCardGrow
 * move sends it to the light deck. That move pauses the game when it is validated, consumes the
 * card when processing finishes, and the game resumes on the light card animation event. Player
 * draws from the deck draw pile cost power through BasementPowerManager.
 */
using Jalbelio.BoardV2;
using System.Collections.Generic;
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.Tower.Basement {
	
    public class BasementBoardManager : SolitaireBoardComponent, IMoveCallbackListener, IMoveValidator
    {
        /// <summary>
        /// Shared power manager, cached when listeners are attached. Its myBoard is set to this
        /// board so that ApplyPenalty acts on it.
        /// </summary>
        private BasementPowerManager basementManager;

        /// <summary>
        /// Light cards already given a type by UpdateLightCard. Counting them by type decides which
        /// type the next revealed light card gets.
        /// </summary>
        private List<LightCard> cardsForRound = new List<LightCard>();


        public BasementBoardManager(SolitaireBoardModel boardModel) : base(boardModel)
        {
            // Runs in the constructor, so basementStorage and basementManager are set before the
            // first move. IsBasementEventActive needs both to be non-null.
            AttachEventListeners();
        }


        #region SolitaireBoardComponent - Component

        public void AttachEventListeners()
        {
            basementManager = BasementPowerManager.Instance;
            // The manager is a singleton, so each new board replaces the board it points to.
            basementManager.myBoard = myBoard;

            basementStorage = BasementPlayerStorage.Instance;

            EventBus.Instance.AddListener<BasementChannel.LightCardAnimationFinished>(this, AtLightCardAnimationFinished);
            // Lets other code type a light card outside a face-up move. A null card is ignored.
            EventBus.Instance.AddListener<BasementChannel.ForceInitLightCard>(this, (BasementChannel.ForceInitLightCard e) => { 
                if (e.lightCard != null) {
                    UpdateLightCard(e.lightCard);
                }
            });

            EventBus.Instance.AddListener<BasementChannel.PowerTutorialFinished>(this, AtPowerTutorialFinished);
        }

        public void AttachListeners(MovePayload movePayload)
        {
            // While the event is inactive no callbacks are attached, so none of the move handlers
            // below run for this move.
            if (!IsBasementEventActive()) {
                return;
            }
            // Hint moves are left alone so that previews never type cards, pause the game or cost
            // power.
            if (movePayload.moveCardSource == MovePayload.Source.Hint)
                return;
            
			movePayload.validCallback += AtValidMove;
            movePayload.animationFinished += AtAnimationFinished;
            movePayload.processingFinished += AtProcessingfinished;
        }
       
        #endregion


        #region IMoveValidator

        /// <summary>
        /// Never rejects a move; it only uses validation as an early hook. A revealed light card
        /// gets its type here, before the valid-move callback refreshes its view.
        /// </summary>
        public bool ValidateMove(MovePayload movePayload)
        {
            if (IsLightCardFaceUp(movePayload) && movePayload.cards[0].IsValid) {
                UpdateLightCard(movePayload.cards[0].AsLightCard);
            }
            // For a grow move the card lands on top of the destination. For example, a light deck
            // holding 3 cards gives destination index 3.
            if (IsLightCardMove(movePayload)) {
                movePayload.sourceCardIndex = movePayload.source.GetCardIndex(movePayload.cards[0]);
                movePayload.destinationCardIndex = movePayload.destination.cards.Count;
            }
            return true;
        }

        #endregion



        #region listeners

        /// <summary>
        /// Each branch also requires a started game, except the battery refill, which only fills
        /// health to the maximum before the game has started.
        /// </summary>
        private void AtValidMove(MovePayload movePayload)
		{
            if (IsLightCardFaceUp(movePayload) && movePayload.cards[0].IsValid && GameKlondikeBase.Instance.gameStarted) {
                CardView lightCardView = myBoardView.GetCardView(movePayload.cards[0]);
                lightCardView.UpdateUI(); 
            }

            if (IsLightCardMove(movePayload) && GameKlondikeBase.Instance.gameStarted && movePayload.cards[0].IsValid) {
                // The pause stays in effect until AtLightCardAnimationFinished publishes
                // ResumeGame.
                EventBus.Instance.Publish(new GameChannel.PauseGame());
            }

            if (IsBatteryRefillMove(movePayload) && !GameKlondikeBase.Instance.gameStarted) {
                BasementPlayerStorage.Instance.healthPoints = BasementPlayerStorage.Instance.maxHealthPoints;
            }
		}

		/// <summary>
		/// Once a face-up move has finished, builds a grow move to light deck pile 0 and processes
		/// it right away. That nested move comes back through ValidateMove and these callbacks as a
		/// LightCardGrow move. A rejected nested move throws.
		/// </summary>
		private void AtProcessingfinished(MovePayload movePayload)
		{
			if (movePayload.isValid && IsLightCardFaceUp(movePayload)) {
				Pile deck = myBoard.boardController.boardState.GetPile(Pile.Type.LightDeck, 0);
				MovePayload payload = MovePayload.LightCardGrowUpAndMove(movePayload.cards[0], movePayload.source, deck);
				bool moveResult = myBoard.ProcessMovePayload(payload);

                if (!moveResult)
                {
                    throw new UnityException("Could not move LightCard from tableau, but we already consume it! BUG!");
                }
			}

            // Runs during that nested grow move and consumes only cards that report IsValid.
            if (movePayload.isValid && IsLightCardMove(movePayload)) {
                Card card = movePayload.cards[0];
                LightCard lightCard = card.AsLightCard;
                if (lightCard.IsValid) {
                    Logger.Info("Consuming card " + lightCard.ToString());
                    lightCard.ConsumeCard();
                }
            }

            // True while any tableau card is still face down. Once every card is face up, the draw
            // penalty is skipped.
            bool notGameWon = myBoard.boardController.boardState.TableauCardCount(Card.Face.Down) > 0;
            if (IsPenaltyMove(movePayload) && notGameWon) {
                basementManager.ApplyPenalty();
                if (BasementTutorialManager.Instance.ShouldShowPowerTutorial()) {
                    // Card input stays locked with this component as owner until
                    // AtPowerTutorialFinished unlocks it.
                    myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.Cards, this);
                }
            }
		}

        private void AtAnimationFinished(MovePayload movePayload) {
            // Skipped while auto-win runs, so no power update is shown during the automatic
            // finish.
            if (IsPenaltyMove(movePayload) && !myBoard.managers.autoWin.isRunning) {
                EventBus.Instance.Publish(new BasementChannel.UpdatePowerVisually(true));
            }
        }


        #region EventBus Listeners

        private void AtLightCardAnimationFinished(BasementChannel.LightCardAnimationFinished e)
		{
            EventBus.Instance.Publish(new GameChannel.ResumeGame()); 
		}

        /// <summary>
        /// A penalty move is a card move out of the DeckDraw pile started by player input or by the
        /// move-history dealer. Undo and every other source return false.
        /// </summary>
        private bool IsPenaltyMove(MovePayload movePayload)
        {
            if (movePayload.IsCardMove() &&
                movePayload.source != null && 
                movePayload.source.type == Pile.Type.DeckDraw
               )
			{
                if (movePayload.moveCardSource == MovePayload.Source.PlayerInput || movePayload.moveCardSource == MovePayload.Source.MoveHistoryDealer)
                    return true;
			}
            return false;
		}

        /// <summary>
        /// Undo moves and moves whose card list is null return false. A face-up move with a card
        /// count other than one throws. A single card counts only if AsLightCard is non-null.
        /// </summary>
        private bool IsLightCardFaceUp(MovePayload movePayload)
        {
            bool result = false;
            if (movePayload.moveCardSource != MovePayload.Source.Undo &&
                movePayload.moveCardType == MovePayload.Type.FaceUp &&
                movePayload.cards != null)
            {
                if (movePayload.cards.Count == 1)
                {
                    LightCard lightCard = movePayload.cards[0].AsLightCard;
                    if (lightCard != null)
                        result = true;
                }
                else
                {
                    throw new UnityException("FaceUp with more/less than 1 card: " + movePayload.cards.Count);
                }
            }
            return result;
        }

        /// <summary>
        /// Same checks as IsLightCardFaceUp, but for LightCardGrow moves.
        /// </summary>
        private bool IsLightCardMove(MovePayload movePayload)
        {
            bool result = false;
            if (movePayload.moveCardSource != MovePayload.Source.Undo &&
                movePayload.moveCardType == MovePayload.Type.LightCardGrow &&
                movePayload.cards != null)
            {
                if (movePayload.cards.Count == 1)
                {
                    LightCard lightCard = movePayload.cards[0].AsLightCard;
                    if (lightCard != null)
                        result = true;
                }
                else
                {
                    throw new UnityException("LightCardGrow with more/less than 1 card: " + movePayload.cards.Count);
                }
            }
            return result;
        }

        private bool IsBatteryRefillMove(MovePayload movePayload)
        {
            return movePayload.moveCardType == MovePayload.Type.BatteryRefill;
        }

        #endregion


        #endregion


        #region light card dealer

        /// <summary>
        /// Set in AttachEventListeners. Holds the round, the per-round type counts and the values
        /// given to the cards.
        /// </summary>
        private BasementPlayerStorage basementStorage;

        /// <summary>
        /// Types are tried in a fixed order. Battery comes first until the round's battery count is
        /// reached, then one Lamp, one Charger and one Generator, each only if the round allows
        /// that type. If no slot is left, it throws. Generator value is round / 4 in integer
        /// division: round 9 gives 2, round 3 gives 0.
        /// </summary>
        private void UpdateLightCard(LightCard lightCard)
        {
            int roundNumber = basementStorage.round;
            if (basementStorage.GetNumberOfTypesForRound(LightCard.LightType.Battery) > 0
                    && ContainsLightCardType(LightCard.LightType.Battery) < basementStorage.GetNumberOfTypesForRound(LightCard.LightType.Battery)) {
                lightCard.InitCard(LightCard.LightType.Battery, basementStorage.healthPointsFromItem);
                cardsForRound.Add(lightCard);
                return;
            }
            if (basementStorage.GetNumberOfTypesForRound(LightCard.LightType.Lamp) > 0
                    && ContainsLightCardType(LightCard.LightType.Lamp) == 0) {
                lightCard.InitCard(LightCard.LightType.Lamp, basementStorage.maxHealthPoints);
                cardsForRound.Add(lightCard);
                return;
            }
            if (basementStorage.GetNumberOfTypesForRound(LightCard.LightType.Charger) > 0
                    && ContainsLightCardType(LightCard.LightType.Charger) == 0) {
                lightCard.InitCard(LightCard.LightType.Charger, basementStorage.healthPointRegeneration);
                cardsForRound.Add(lightCard);
                return;
            }
            if (basementStorage.GetNumberOfTypesForRound(LightCard.LightType.Generator) > 0
                    && ContainsLightCardType(LightCard.LightType.Generator) == 0) {
                int generatorPartValue = roundNumber / 4;
                lightCard.InitCard(LightCard.LightType.Generator, generatorPartValue);
                cardsForRound.Add(lightCard);
                return;
            }
            throw new UnityException("Delear added too many light cards in board! Please fix light cards dealer!");
        }

        /// <summary>
        /// Sum of the round's counts for all four light types.
        /// </summary>
        public int GetNumberOfLightCardsToDeal()
        {
            int numberOfLightCards = 0;
            numberOfLightCards += basementStorage.GetNumberOfTypesForRound(LightCard.LightType.Lamp);
            numberOfLightCards += basementStorage.GetNumberOfTypesForRound(LightCard.LightType.Charger);
            numberOfLightCards += basementStorage.GetNumberOfTypesForRound(LightCard.LightType.Generator);
            numberOfLightCards += basementStorage.GetNumberOfTypesForRound(LightCard.LightType.Battery);
            return numberOfLightCards;
        }

        /// <summary>
        /// Returns how many cards of this type are in cardsForRound, not a bool.
        /// </summary>
        private int ContainsLightCardType(LightCard.LightType lightType)
        {
            int typeNumber = 0;
            foreach (LightCard card in cardsForRound) {
                if (card.lightType == lightType) {
                    typeNumber++;
                }
            }
            return typeNumber;
        }

        private bool IsBasementEventActive()
		{
            if (basementStorage != null && basementStorage.IsActive() && basementManager != null) {
                return true;
            }
            return false;
		}

		/// <summary>
		/// Clears and drops the list, then removes this component from both the board bus and the
		/// global bus.
		/// </summary>
		protected override void CustomRelease()
        {
            cardsForRound.Clear();
            cardsForRound = null;
            myBoard.myBus.RemoveAllListeners(this);
            EventBus.Instance.RemoveAllListeners(this);
        }

		#endregion

	    /// <summary>
	    /// Releases the card lock taken in AtProcessingfinished, using the same owner.
	    /// </summary>
	    private void AtPowerTutorialFinished(BasementChannel.PowerTutorialFinished e)
	    {
            myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.Cards, this);
	    }
    }
}
