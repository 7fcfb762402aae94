/*
 * Automatically sends eligible cards to their suit's foundation during a solitaire game, one move
 * per attempt. Board events (a group of cards arriving, a card being turned) and global game
 * events (start, pause, resume, stop) trigger TryDoAutoEndMove. It asks GetAutoEndMove for a
 * single candidate and hands it to DoTheDo, which publishes the move on the board's bus. isEnabled
 * gates every attempt, while isGameStarted tracks whether a game is running between StartGame and
 * BeforeStopGame. lastSentCards holds a chosen card from its selection until its move has been
 * published.
 */
using System.Collections.Generic;
using UnityEngine;

using Jalbelio.Events;
using Jalbelio.Base;

namespace AlraVex
{
    public class AutoEndManager : BelriLin
    {
        protected Player player;
        /// <summary>
        /// Cached once from the player's game data in the constructor; all listeners and moves use
        /// this instance.
        /// </summary>
        protected SolitaireBoardModel board;

        /// <summary>
        /// Cards already picked for a move whose publish has not returned yet; GetAutoEndMove skips
        /// them, so a re-entrant attempt made while publishing cannot pick the same card again.
        /// </summary>
        protected List<Card> lastSentCards = new List<Card>(10);

        protected bool isGameStarted = false;

        /// <summary>
        /// Gates TryDoAutoEndMove. Pause and resume flip it directly without touching listeners,
        /// while Enable and Disable also attach or detach them.
        /// </summary>
        public bool isEnabled { get; private set; }
        public bool debug;
        public bool touchDisable;

        /// <summary>
        /// Counts the moves handed to DoTheDo; ToString reports it.
        /// </summary>
        public int triggerCount { get; private set; }

        /// <summary>
        /// Enabled by default, which subscribes immediately, so the manager reacts as soon as a
        /// StartGame event arrives.
        /// </summary>
        public AutoEndManager(Player player, bool isDefaultEnable = true)
        {
            this.player = player;
            this.board = player.gameData.board;

            triggerCount = 0;

            if (isDefaultEnable)
            {
                Enable();
            }
        }

        public void Enable()
        {
            // The guard keeps listeners from being attached twice when Enable is called
            // repeatedly.
            if (!isEnabled)
            {
                isEnabled = true;
                AttachListeners();
            }
        }

        public void Disable()
        {
            // This also runs when a pause has already cleared isEnabled mid-game, so listeners are
            // still detached in that state.
            if (isEnabled || isGameStarted)
            {
                isEnabled = false;
                DetachListeners();
            }
        }

        void AttachListeners()
        {
            // Board events come from the board's own bus and lifecycle events from the global
            // EventBus. Both are keyed by this instance, so DetachListeners can drop them all with
            // two calls.
            board.myBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtCardsReachedDestination);
            board.myBus.AddListener<BoardChannel.AfterCardTurnFace>(this, AtAfterCardTurnFace);

            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
            EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
        }

        void DetachListeners()
        {
            board.myBus.RemoveAllListeners(this);
            EventBus.Instance.RemoveAllListeners(this);
        }

        public void AtStartGame(GameChannel.StartGame e)
        {
            // The game is marked as running and, if enabled, a move is tried at once in case the
            // starting layout already has a playable card.
            isGameStarted = true;

            if (isEnabled)
            {
                TryDoAutoEndMove();
            }
        }

        public void AtPauseGame(GameChannel.PauseGame e)
        {
            if (isGameStarted)
            {
                // Only the flag is cleared; listeners stay attached, and every incoming event then
                // stops at the isEnabled check in TryDoAutoEndMove.
                isEnabled = false;
            }
        }

        public void AtResumeGame(GameChannel.ResumeGame e)
        {
            if (isGameStarted)
            {
                // The flag is re-enabled and the board scanned at once, because cards that became
                // eligible during the pause produced no move.
                isEnabled = true;
                TryDoAutoEndMove();
            }
        }

        public void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {
            try
            {
                // Disable runs while isGameStarted is still true, so it detaches even if a pause
                // already cleared isEnabled. Exceptions are logged rather than thrown back to the
                // publisher.
                Disable();
                isGameStarted = false;
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void AtCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e)
        {
            // The last card of the arrived group is tried first as the specific card; if it is
            // refused, the discard and tableau piles are still scanned.
            TryDoAutoEndMove(e.cards[e.cards.Count - 1]);
        }

        public void AtAfterCardTurnFace(BoardChannel.AfterCardTurnFace e)
        {
            // This handler ignores events outside a running game, unlike the arrival handler,
            // which relies only on the isEnabled check.
            if (!isGameStarted) { return; }
            if ((e.pile.pileType == CardPileType.Moving) ||
                (e.pile.pileType == CardPileType.Deck_Draw) ||
                (e.pile.pileType == CardPileType.Foundation))
            {
                // only act on revealed portions of tableau and discard
                return;
            }
            if (e.card.IsFaceDown())
            {
                // card is not visible
                return;
            }
            if (e.card.hasViewInTransit)
            {
                // card is currently flying physically
                return;
            }

            // A turned card that sits on top of its pile is tried first as the specific card;
            // otherwise only the discard and tableau tops are scanned.
            var isTheLastCard = (e.pile.GetLastCard() == e.card);
            if (isTheLastCard)
            {
                TryDoAutoEndMove(e.card);
            }
            else
            {
                TryDoAutoEndMove();
            }
        }

        public void TryDoAutoEndMove(Card specificCard = null)
        {
            // Nothing happens while disabled or while the board reports any active power-up
            // blockers. Otherwise at most one card moves per call, and later moves depend on later
            // events reaching the handlers above.
            if (!isEnabled) { return; }
            if (board.powerupBlockers > 0) { return; }
            var move = GetAutoEndMove(specificCard);
            if (move != null)
            {
                DoTheDo(move, (wasSuccess) =>
                {
                });

            }
        }

        /// <summary>
        /// Candidates are checked in a fixed priority: the given card, then the discard pile's top
        /// card, then each tableau column's top card in pilesTableau order. The first card that is
        /// face up, not in flight, accepted by the rules on its suit's foundation and not already
        /// pending wins. It is added to lastSentCards before returning; null means nothing
        /// qualifies.
        /// </summary>
        AutoEndMove GetAutoEndMove(Card specificCard)
        {
            Card card;
            CardPileModel fromPile, toPile;

            // 1. look at specificcard, check it's on top of its pile, send it to his proper foundation
            if (specificCard != null)
            {
                fromPile = (board.cardModelToPileModel[specificCard]);
                // pileFoundations is indexed by suit, so the target is always the foundation for
                // the card's own suit.
                toPile = board.pileFoundations[specificCard.Suit];

                if (specificCard.IsFaceUp() &&
                   !specificCard.hasViewInTransit &&
                    board.cardRules.CanAddCards(specificCard, toPile) &&
                    !lastSentCards.Contains(specificCard))
                {
                    lastSentCards.Add(specificCard);

                    if (debug)
                        this.Log("AEND", "send " + specificCard.ToString() + " from specificCard to foundation");

                    return new AutoEndMove(specificCard, fromPile, toPile);
                }
                else
                {
                    // A refused specific card does not end the search; the discard and tableau
                    // checks below still run. The debug line appends the four conditions in the
                    // order they are tested.
                    if (debug)
                        this.Log("AEND", "refused " + specificCard.ToString() + " from specificCard to foundation "
                        + specificCard.IsFaceUp() + specificCard.hasViewInTransit + board.cardRules.CanAddCards(specificCard, toPile) + lastSentCards.Contains(specificCard));
                }
            }


            // 2. Then go look for a card from the discard pile that could go on a foundation : only look at the top card.
            if (board.pileDiscard.GetCardsCount() > 0)
            {
                card = (board.pileDiscard.GetLastCard());
                fromPile = (board.pileDiscard);
                toPile = (board.pileFoundations[card.Suit]);

                if (card.IsFaceUp() &&
                   !card.hasViewInTransit &&
                    board.cardRules.CanAddCards(card, toPile) &&
                    !lastSentCards.Contains(card))
                {
                    lastSentCards.Add(card);

                    if (debug)
                        this.Log("AEND", "send " + card + " from discard to foundation");

                    return new AutoEndMove(card, fromPile, toPile);
                }
            }

            // 3. From this point of view, look for any candidate card in a tableau column : only look at the top card of each column.

            foreach (var pile in this.board.pilesTableau)
            {
                // Empty columns are skipped because they have no top card to offer.
                if (pile.GetCardsCount() <= 0) { continue; }

                card = (pile.GetLastCard());
                fromPile = (pile);
                toPile = (board.pileFoundations[card.Suit]);

                if (card.IsFaceUp() &&
                   !card.hasViewInTransit &&
                    board.cardRules.CanAddCards(card, toPile) &&
                    !lastSentCards.Contains(card))
                {
                    lastSentCards.Add(card);

                    if (debug)
                        this.Log("AEND", "send " + card + " from pile to foundation");

                    return new AutoEndMove(card, fromPile, toPile);
                }

            }


            return null;
        }

        private void DoTheDo(AutoEndMove move, BoardChannel.AtFinish moveCardAnimationCallback)
        {
            // The attempt is counted, then either the animated or the instant move request is
            // published, tagged AUTO_END. The card leaves lastSentCards only after Publish
            // returns, so any attempt made during publishing skips it.
            triggerCount++;

            if (board.moveWithAnimations)
            {
                board.myBus.Publish(new BoardChannel.MoveCardsFromPileToPileWithAnimation(move.card, move.fromPile, move.toPile, BoardChannel.MoveCardSource.AUTO_END, moveCardAnimationCallback, mono));
            }
            else
            {
                board.myBus.Publish(new BoardChannel.MoveCardsFromPileToPile(move.card, move.fromPile, move.toPile, BoardChannel.MoveCardSource.AUTO_END));
            }

            lastSentCards.Remove(move.card);
        }


        public override string ToString()
        {
            return "AutoEnd for " + this.player.ToString() + " triggered " + this.triggerCount + " times";
        }
    }


    /// <summary>
    /// Plain holder for one chosen card and the piles it moves between, passed from GetAutoEndMove
    /// to DoTheDo.
    /// </summary>
    class AutoEndMove
    {
        public Card card;
        public CardPileModel fromPile;
        public CardPileModel toPile;

        public AutoEndMove(Card card, CardPileModel fromPile, CardPileModel toPile)
        {
            this.card = card;
            this.fromPile = fromPile;
            this.toPile = toPile;
        }
    }
}
