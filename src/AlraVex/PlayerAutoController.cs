/*
 * Turns moves chosen by an automatic strategy into board events for one player. The constructor
 * builds a PlayerAutoControllerHintStrategy, which calls back into MoveCards, DrawCard, ResetDeck,
 * UseMagicAtChance and SetStuck. Those methods publish board events or update game data, record
 * the last action in state, and then invoke the supplied callback. Game start, pause, resume and
 * stop arrive through the global EventBus while the controller is enabled, and are forwarded to
 * the strategy. The controller also keeps the count of foundation moves, the count of successful
 * magic uses and the move numbers at which magic succeeded, all for the strategy to read.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using UnityEngine;

namespace AlraVex {
    public class PlayerAutoController : BelriLin, IPlayerAutoController {
        public enum BoardOpponentState {
            MOVE_CARD_TO_PILE,
            MOVE_CARD_TO_FOUNDATION,
            MOVE_CARD_TO_DISCARD,
            TURN_DECK,
            USE_POWERUP,
            STUCK
        }

        /// <summary>
        /// Category of the most recent action. MoveCards, DrawCard, ResetDeck and SetStuck(true)
        /// overwrite it, and nothing in this class reads it back.
        /// </summary>
        public BoardOpponentState state;

        protected Player player;

        protected SolitaireBoardModel board;

        protected IPlayerAutoControllerStrategy controller;

        protected Dictionary<string, float> animationTimingsMoveCard;

        /// <summary>
        /// Counts MoveCards calls whose target is a Foundation pile, once per call however many
        /// cards were passed. SetStuck compares it against 52.
        /// </summary>
        protected int cardsSentToFoundation = 0;

        protected int magicUsed = 0;

        protected bool isGameStarted = false;

        /// <summary>
        /// Move numbers handed to AddMagicUsedAtMove, kept in call order with duplicates preserved.
        /// </summary>
        protected List<int> moveMagicUsage;

        /// <summary>
        /// Cached event instances that UpdateMoveEvent creates on first use and then overwrites
        /// field by field, so every published move reuses the same object.
        /// </summary>
        protected BoardChannel.MoveCardsFromPileToPile moveCardsFromPileToPile;

        protected BoardChannel.MoveCardsFromPileToPileAtIndex moveCardsFromPileToPileAtIndex;

        public bool isEnabled { get; protected set; }
        
        /// <summary>
        /// Leaves player, board, controller and moveMagicUsage unset and attaches no listeners.
        /// AddMagicUsedAtMove recreates the list if it is still null.
        /// </summary>
        protected PlayerAutoController() { }

        public PlayerAutoController(Player player, bool isDefaultEnable = true) {
            this.player = player;
            this.board = player.gameData.board;
            this.moveMagicUsage = new List<int>();

            // The strategy gets this controller plus timing, magic-count, score-difference chance
            // and operation-count settings from the player's AI helper. Its constructor throws if
            // the timing dictionary lacks any required key.
            this.controller = new PlayerAutoControllerHintStrategy(
                this, 
                player.aiHelper.GetMinMaxTimingsHintStrategy(player.GetLevel(true)), 
                player.managers.hintStrategy, 
                player.aiHelper.GetPlayerMagicCount(), 
                player.aiHelper.GetChancesForScoreDifferenceToUseMagic(),
                player.aiHelper.GetOperationsCountToUseMagic()
                );

            // Enabling here subscribes to the game lifecycle events, so a StartGame published
            // afterwards starts the strategy without an explicit Start call.
            if (isDefaultEnable) {
                this.Enable();
            }

        }

        /// <summary>
        /// Listeners are attached only on the false-to-true transition, so repeated calls do not
        /// register handlers again.
        /// </summary>
        public void Enable() {
            if (!this.isEnabled) {
                this.isEnabled = true;
                this.AttachListeners();
            }

        }

        /// <summary>
        /// Once disabled, the action methods that check isEnabled skip their work but still invoke
        /// the callback, so a waiting strategy is not left hanging.
        /// </summary>
        public void Disable() {
            if (this.isEnabled) {
                this.isEnabled = false;
                this.DetachListeners();
            }

        }

        

        public void Start() {
            this.controller.Start();
        }

        public void Stop() {
            this.controller.Stop();
        }

        private void AttachListeners() {
            Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
            Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
            Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
        }

        private void DetachListeners() {
            Jalbelio.Events.EventBus.Instance.RemoveAllListeners(this);
        }

        /// <summary>
        /// Marks the game started before starting the strategy, because pause and resume events are
        /// ignored until this flag is set.
        /// </summary>
        protected void AtStartGame(GameChannel.StartGame e) {
            this.isGameStarted = true;
            this.controller.Start();
        }

        protected void AtPauseGame(GameChannel.PauseGame e) {
            if (this.isGameStarted) {
                this.controller.Pause();
            }
        }

        protected void AtResumeGame(GameChannel.ResumeGame e) {
            if (this.isGameStarted) {
                this.controller.Resume();
            }
        }

        /// <summary>
        /// Disable runs before the strategy is stopped. A later SetStuck from the strategy's exit
        /// path therefore finds the controller disabled and only invokes its callback. Any
        /// exception is logged rather than propagated, and isGameStarted is reset only when both
        /// calls succeed.
        /// </summary>
        protected void AtStopGame(GameChannel.StopGame e) {
            try {
                this.Disable();
                this.controller.Stop();
                this.isGameStarted = false;
            } catch (System.Exception exception) {
                Debug.LogException(exception);
            }
        }


        public Player GetPlayer() {
            return player;
        }

        public int GetCardsSentToFoundation() {
            return this.cardsSentToFoundation;
        }

        public int GetMagicUsed() {
            return this.magicUsed;
        }


        /// <summary>
        /// When disabled, the callback still runs so a strategy waiting on it can continue. Discard
        /// and draw targets count as MOVE_CARD_TO_DISCARD, Foundation targets as
        /// MOVE_CARD_TO_FOUNDATION plus one to cardsSentToFoundation, and any other pile as
        /// MOVE_CARD_TO_PILE. The shared event is refilled with source CONTROLLER and published,
        /// and then the callback runs synchronously.
        /// </summary>
        public void MoveCards(List<Card> cards, CardPileModel fromPile, CardPileModel toPile, System.Action callback = null) {
            if (!this.isEnabled) {
                if (callback != null) callback();
                return;
            }
            if (toPile.pileType == CardPileType.Deck_Discard || toPile.pileType == CardPileType.Deck_Draw) {
                this.state = BoardOpponentState.MOVE_CARD_TO_DISCARD;
            } else if (toPile.pileType == CardPileType.Foundation) {
                this.state = BoardOpponentState.MOVE_CARD_TO_FOUNDATION;
                cardsSentToFoundation++;
            } else {
                this.state = BoardOpponentState.MOVE_CARD_TO_PILE;
            }

            this.UpdateMoveEvent(cards, fromPile, toPile, BoardChannel.MoveCardSource.CONTROLLER);
            this.board.myBus.Publish(this.moveCardsFromPileToPile);

            if (callback != null) callback();
        }

        /// <summary>
        /// Uses the same classification and counting as the other overload, but fills and publishes
        /// the separate at-index event carrying toPileIdex.
        /// </summary>
        public void MoveCards(int toPileIdex, List<Card> cards, CardPileModel fromPile, CardPileModel toPile, System.Action callback = null) {
            if (!this.isEnabled) {
                if (callback != null) callback();
                return;
            }

            if (toPile.pileType == CardPileType.Deck_Discard || toPile.pileType == CardPileType.Deck_Draw) {
                this.state = BoardOpponentState.MOVE_CARD_TO_DISCARD;
            } else if (toPile.pileType == CardPileType.Foundation) {
                this.state = BoardOpponentState.MOVE_CARD_TO_FOUNDATION;
                cardsSentToFoundation++;
            } else {
                this.state = BoardOpponentState.MOVE_CARD_TO_PILE;
            }

            this.UpdateMoveEvent(toPileIdex, cards, fromPile, toPile, BoardChannel.MoveCardSource.CONTROLLER);

            this.board.myBus.Publish(this.moveCardsFromPileToPileAtIndex);

            if (callback != null) callback();
        }

        /// <summary>
        /// Only a true value changes anything: state becomes STUCK, and the player's game data is
        /// marked stuck unless exactly 52 foundation moves were recorded. A false value just
        /// invokes the callback.
        /// </summary>
        public void SetStuck(bool newStuckValue, System.Action callback = null) {
            if (!this.isEnabled) {
                if (callback != null) callback();
                return;
            }

            if (newStuckValue) {
                this.state = BoardOpponentState.STUCK;
            }

            bool res = this.cardsSentToFoundation == 52;
            if (newStuckValue && !res) {
                this.player.gameData.SetStuck(newStuckValue);
            }

            if (callback != null) callback();
        }

        /// <summary>
        /// Runs whether or not the controller is enabled. Publishes a DeckReset with source
        /// CONTROLLER and the forceReset flag, then invokes the callback immediately.
        /// </summary>
        public void ResetDeck(bool forceReset = false, System.Action callback = null) {
            this.state = BoardOpponentState.TURN_DECK;

            this.board.myBus.Publish(new BoardChannel.DeckReset(BoardChannel.MoveCardSource.CONTROLLER, forceReset));

            if (callback != null) callback();
        }

        /// <summary>
        /// Unlike the other actions, the callback is deferred: it runs inside the AtFinish handler
        /// carried by the MagicActionEvent, with the success flag passed through. On success
        /// magicUsed grows by one, and a MagicAtChanceActionEvent carrying the chance is published
        /// on the global EventBus rather than the board bus.
        /// </summary>
        public void UseMagicAtChance(int chance, System.Action<bool> callback = null) {
            BoardChannel.AtFinish at = (bool wasSuccess) => {
                if (wasSuccess) {
                    this.magicUsed++;
                    Jalbelio.Events.EventBus.Instance.Publish(new BoardChannel.MagicAtChanceActionEvent(chance));
                } else {
                    Logger.Info("Ai could not use magic - no cards to reveal?");
                }

                if (callback != null) callback(wasSuccess);
            };

            this.board.myBus.Publish<BoardChannel.MagicActionEvent>(new BoardChannel.MagicActionEvent(at));
        }

        /// <summary>
        /// Moves the draw pile's last card to the discard pile as a one-card move, turning it face
        /// up first. With an empty draw pile it resets the deck instead, which leaves state at
        /// TURN_DECK. Either way the callback runs exactly once, since ResetDeck is called without
        /// one.
        /// </summary>
        public void DrawCard(System.Action callback = null) {
            this.state = BoardOpponentState.MOVE_CARD_TO_DISCARD;
            if (this.board.pileDraw.cards.Count > 0) {
                var cardFromTop = this.board.pileDraw.GetLastCard();
                cardFromTop.TurnFaceUp(false);
                this.UpdateMoveEvent(cardFromTop, this.board.pileDraw, this.board.pileDiscard, BoardChannel.MoveCardSource.CONTROLLER);
                this.board.myBus.Publish(this.moveCardsFromPileToPile);
            } else {
                this.ResetDeck();
            }
            if (callback != null) callback();
        }

        /// <summary>
        /// Returns the field itself rather than a copy, so callers see later additions.
        /// </summary>
        public List<int> GetMoveMagicUsage() {
            return this.moveMagicUsage;
        }

        public void AddMagicUsedAtMove(int moveNumber) {
            if (this.moveMagicUsage == null) {
                this.moveMagicUsage = new List<int>();
            }
            this.moveMagicUsage.Add(moveNumber);
        }

        /// <summary>
        /// Creates the event on the first call and afterwards overwrites all seven fields in place,
        /// so the same instance is republished for every later move.
        /// </summary>
        protected void UpdateMoveEvent(List<Card> sentCards, CardPileModel fromPile, CardPileModel toPile, BoardChannel.MoveCardSource moveCardSource, bool isRollback = false, bool fromAnimation = false, bool isShortSwipe = false) {
            if (this.moveCardsFromPileToPile == null) {
                this.moveCardsFromPileToPile = new BoardChannel.MoveCardsFromPileToPile(sentCards, fromPile, toPile, moveCardSource, isRollback, fromAnimation, isShortSwipe);
            } else {
                this.moveCardsFromPileToPile.sentCards = sentCards;
                this.moveCardsFromPileToPile.fromPile = fromPile;
                this.moveCardsFromPileToPile.toPile = toPile;
                this.moveCardsFromPileToPile.moveCardSource = moveCardSource;
                this.moveCardsFromPileToPile.isRollback = isRollback;
                this.moveCardsFromPileToPile.fromAnimation = fromAnimation;
                this.moveCardsFromPileToPile.isShortSwipe = isShortSwipe;
            }
        }

        /// <summary>
        /// Wraps the single card in a new list and delegates to the list overload.
        /// </summary>
        protected void UpdateMoveEvent(Card sentCard, CardPileModel fromPile, CardPileModel toPile, BoardChannel.MoveCardSource moveCardSource, bool isRollback = false, bool fromAnimation = false, bool isShortSwipe = false) {
            var sentCards = new List<Card>();
            sentCards.Add(sentCard);
            this.UpdateMoveEvent(sentCards, fromPile, toPile, moveCardSource, isRollback, fromAnimation, isShortSwipe);
        }

        /// <summary>
        /// Uses the same create-or-overwrite pattern for the at-index event, which also carries
        /// toPileIndex.
        /// </summary>
        protected void UpdateMoveEvent(int toPileIndex, List<Card> sentCards, CardPileModel fromPile, CardPileModel toPile, BoardChannel.MoveCardSource moveCardSource, bool isRollback = false, bool fromAnimation = false, bool isShortSwipe = false) {
            if (this.moveCardsFromPileToPileAtIndex == null) {
                this.moveCardsFromPileToPileAtIndex = new BoardChannel.MoveCardsFromPileToPileAtIndex(toPileIndex, sentCards, fromPile, toPile, moveCardSource, isRollback, fromAnimation, isShortSwipe);
            } else {
                this.moveCardsFromPileToPileAtIndex.toPileIndex = toPileIndex;
                this.moveCardsFromPileToPileAtIndex.sentCards = sentCards;
                this.moveCardsFromPileToPileAtIndex.fromPile = fromPile;
                this.moveCardsFromPileToPileAtIndex.toPile = toPile;
                this.moveCardsFromPileToPileAtIndex.moveCardSource = moveCardSource;
                this.moveCardsFromPileToPileAtIndex.isRollback = isRollback;
                this.moveCardsFromPileToPileAtIndex.fromAnimation = fromAnimation;
                this.moveCardsFromPileToPileAtIndex.isShortSwipe = isShortSwipe;
            }
        }

    }
}
