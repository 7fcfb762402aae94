/*
 * Runs the magic power-up on a solitaire board by taking the lowest-value blocked tableau card off
 * its pile. init must run first: it takes the board from the player, subscribes to
 * MagicActionEvent on the board bus, and subscribes to StopGame on the global bus, which removes
 * both subscriptions. With animations on, the chosen card is marked in transit and
 * WhichCardWillMoveWithMagic is published so another listener can carry out the move. With
 * animations off, the card is turned face up and a direct move is published to its suit's
 * foundation or to the discard pile. UseMagicTwice does this for two cards half a second apart and
 * locks input in between.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using DG.Tweening;
using Jalbelio.Tower;

namespace AlraVex
{
    public class BoardMagicManager : BelriLin
    {
        /// <summary>
        /// Seconds between the two cards in UseMagicTwice. The second card is searched only after
        /// this gap, when the first card is already flagged as in transit (in the animated case)
        /// and is skipped.
        /// </summary>
        private const float useMagicTwiceDelay = 0.5f;

        protected SolitaireBoardModel board;

        public void init(Player player)
        {
            board = player.gameData.board;

            AttachListeners();
        }

        public virtual void AttachListeners()
        {
            board.myBus.AddListener<BoardChannel.MagicActionEvent>(this, AtMagicAction);
            EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
        }

        /// <summary>
        /// Answers through the optional callback. It passes true only when a magic move was
        /// started, and false when no candidate card exists. A null callback is allowed.
        /// </summary>
        public virtual void AtMagicAction(BoardChannel.MagicActionEvent actionEv)
        {
            if (CanUseMagic() && GetNextCardForMagic() != null)
            {
                UseMagic();
                if (actionEv.callback != null)
                {
                    actionEv.callback(true);
                }
            }
            else
            {
                if (actionEv.callback != null)
                {
                    actionEv.callback(false);
                }
            }
        }

        /// <summary>
        /// True when any tableau pile has a blocked card. It ignores the in-transit and last-card
        /// exclusions, which is why AtMagicAction also checks GetNextCardForMagic.
        /// </summary>
        public bool CanUseMagic()
        {
            foreach (var pile in board.pilesTableau)
            {
                if (pile.GetBlockedCards().Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        public void UseMagic()
        {
            // Throws when no candidate is left, so callers check GetNextCardForMagic first, as
            // AtMagicAction does.
            Card nextCardForMagic = GetNextCardForMagic();

            if (nextCardForMagic == null)
            {
                throw new UnityException("Either no available card to use at magic button press");
            }

            CardPileModel nextCardPile = board.cardModelToPileModel[nextCardForMagic];
            var nextCardForMagicSuit = nextCardForMagic.Suit;

            Logger.Info("UseMagic  - found card " + nextCardForMagic + " in pile " + nextCardPile);

            if (board.moveWithAnimations)
            {
                // Marking the card in transit keeps GetNextCardForMagic and the hint conditions
                // from choosing it again while its view moves.
                nextCardForMagic.hasViewInTransit = true;
                board.myBus.Publish(new BoardChannel.WhichCardWillMoveWithMagic(nextCardForMagic, nextCardPile, nextCardForMagicSuit, BoardChannel.MoveCardSource.MAGIC));
            }
            else
            {
                UseMagicWithoutAnimation(nextCardForMagic, nextCardPile, nextCardForMagicSuit);
            }
        }

        /// <summary>
        /// Scans every blocked card of every tableau pile and keeps the one with the strictly
        /// smallest Value, so on a tie the first one found in pile order wins. Example: pile A has
        /// blocked 5 then 3 and pile B has a blocked 3; the result is A's 3. Returns null when no
        /// card qualifies.
        /// </summary>
        public Card GetNextCardForMagic()
        {
            Card nextCardForMagic = null;
            foreach (var pile in board.pilesTableau)
            {
                foreach (var card in pile.GetBlockedCards())
                {
                    // the first card found or with a smaller value
                    if (nextCardForMagic == null || card.Value < nextCardForMagic.Value)
                    {
                        if (card.hasViewInTransit)
                        {
                            continue;
                        }

                        // if it is the last card in the pile, we should skip it
                        if (card == pile.GetLastCard())
                        {
                            continue;
                        }

                        nextCardForMagic = card;
                    }
                }
            }

            return nextCardForMagic;
        }

        private void UseMagicWithoutAnimation(Card card, CardPileModel fromPile, CardSuit suit)
        {
            // The card is flipped and made interactable before the move is published, so listeners
            // of MoveCardsFromPileToPile see it face up.
            card.TurnFaceUp();
            card.IsInteractable = true;

            CardPileModel destinationPile;

            // is the card destination the foundation pile or the discard pile?
            if (board.cardRules.CanAddCards(card, board.pileFoundations[suit]))
            {
                destinationPile = board.pileFoundations[suit];
            }
            else
            {
                destinationPile = board.pileDiscard;
            }

            board.myBus.Publish(new BoardChannel.MoveCardsFromPileToPile(card, fromPile, destinationPile, BoardChannel.MoveCardSource.MAGIC));
        }

        /// <summary>
        /// Runs a DOTween sequence with two callbacks split by useMagicTwiceDelay. If no first card
        /// exists, it only publishes the unlock events and returns. Otherwise the first callback
        /// locks touch input and menu buttons under the tag use_magic_twice, and the second
        /// callback releases them on both of its paths.
        /// </summary>
        protected void UseMagicTwice()
        {
            // The first card is chosen now, before the sequence plays, and the first callback uses
            // it without searching again.
            Card firstCard = GetNextCardForMagic();

            if (firstCard == null)
            {
                LogDebugException("UseMagicTwice but no valid cards found!");
                board.myBus.Publish(new BoardChannel.SetInputTouchLocked(false, "use_magic_twice"));
                EventBus.Instance.Publish(new MenuBarChannel.SetButtonsEnabled(false, "use_magic_twice", false));
                return;
            }

            Sequence useMagicTwiceSeq = DOTween.Sequence();

            useMagicTwiceSeq.AppendCallback(() =>
            {
                board.myBus.Publish(new BoardChannel.SetInputTouchLocked(true, "use_magic_twice"));
                EventBus.Instance.Publish(new MenuBarChannel.SetButtonsEnabled(true, "use_magic_twice", false));

                CardPileModel firstCardPile = board.cardModelToPileModel[firstCard];
                Logger.Info("UseMagicTwice  - found first card " + firstCard + " in pile " + firstCardPile);

                if (board.moveWithAnimations)
                {
                    firstCard.hasViewInTransit = true;
                    board.myBus.Publish(new BoardChannel.WhichCardWillMoveWithMagic(firstCard, firstCardPile, firstCard.Suit, BoardChannel.MoveCardSource.MAGIC));
                }
                else
                {
                    UseMagicWithoutAnimation(firstCard, firstCardPile, firstCard.Suit);
                }
            });
            useMagicTwiceSeq.AppendInterval(useMagicTwiceDelay);
            useMagicTwiceSeq.AppendCallback(() =>
            {
                // Searched again after the delay. A null result here means only one card could be
                // moved, and the lock is still released.
                Card nextCardForMagic = GetNextCardForMagic();

                if (nextCardForMagic == null)
                {
                    board.myBus.Publish(new BoardChannel.SetInputTouchLocked(false, "use_magic_twice"));
                    EventBus.Instance.Publish(new MenuBarChannel.SetButtonsEnabled(false, "use_magic_twice", false));
                    return;
                }

                CardPileModel fromPile = board.cardModelToPileModel[nextCardForMagic];
                Logger.Info("UseMagicTwice  - found second card " + nextCardForMagic + " in pile " + fromPile);

                if (board.moveWithAnimations)
                {
                    nextCardForMagic.hasViewInTransit = true;
                    // The second card is sent with the FREE_MAGIC source, while the first card
                    // uses MAGIC.
                    board.myBus.Publish(new BoardChannel.WhichCardWillMoveWithMagic(nextCardForMagic, fromPile, nextCardForMagic.Suit, BoardChannel.MoveCardSource.FREE_MAGIC));
                }
                else
                {
                    UseMagicWithoutAnimation(nextCardForMagic, fromPile, nextCardForMagic.Suit);
                }

                board.myBus.Publish(new BoardChannel.SetInputTouchLocked(false, "use_magic_twice"));
                EventBus.Instance.Publish(new MenuBarChannel.SetButtonsEnabled(false, "use_magic_twice", false));
            });

            useMagicTwiceSeq.Play();
        }

        /// <summary>
        /// An exception from unsubscribing is logged instead of escaping the StopGame handler.
        /// </summary>
        public void AtStopGame(GameChannel.StopGame e)
        {
            try
            {
                RemoveListeners();
            }
            catch (System.Exception e1)
            {
                Debug.LogException(e1);
            }
        }

        private void RemoveListeners()
        {
            // Removes every listener this object registered on both buses, including the two added
            // in AttachListeners.
            board.myBus.RemoveAllListeners(this);

            EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
