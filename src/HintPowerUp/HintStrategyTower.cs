/*
 * A variant of the hint strategy that offers magic only when magic currency is left, enough
 * face-down tableau cards remain, and recent play has been nothing but drawing and resetting the
 * deck. After each MoveCardsFromPileToPile on the board bus, it adds to lastHintTypes the type of
 * the hint that would be given without magic, or null when there is none. The magic quantity comes
 * from a MagicManager delivered by an async provider event on the global bus. Until that event
 * arrives, the quantity is 0 and no magic hint is given.
 */
using System.Collections.Generic;
using AlraVex;
using Jalbelio.Events;
using UnityEngine;

namespace HintPowerUp
{
    public class HintStrategyTower : HintStrategy
    {
        private const int DEFAULT_NUMBER_OF_DECK_MOVES = 15;

        /// <summary>
        /// Static, and read when lastHintTypes is built, so it sets both the buffer's size argument
        /// and the count that AreLastHintsDrawReset requires.
        /// </summary>
        private static int numberOfDeckMoves = DEFAULT_NUMBER_OF_DECK_MOVES;

        private MagicManager magicManager;
        private Buffer<object> lastHintTypes = new Buffer<object>(numberOfDeckMoves);

        public HintStrategyTower(SolitaireBoardModel boardModel) : base(boardModel)
        {
            EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<MagicManager>>(this, (Jalbelio.Events.StickyChannel.ProviderRequestAsync<MagicManager> ev) =>
            {
                magicManager = ev.instance;
            });

            boardModel.myBus.AddListener<BoardChannel.MoveCardsFromPileToPile>(this, AtMoveCardsFromPileToPile);
        }

        private void AtMoveCardsFromPileToPile(BoardChannel.MoveCardsFromPileToPile ev)
        {
            GetAvailableHintWithoutMagic();
        }

        override public Hint getAvailableHint()
        {
            Hint hint = getAvailableCardMove();
            if (hint != null)
            {
                return hint;
            }

            // Example: magic enabled, 2 currency, 3 face-down cards, 2 flips since the last
            // foundation move, and at least 15 buffered entries that are all draw or reset. This
            // gives a magic hint ahead of any draw hint.
            bool shouldAddMagicHint = (magicStateEnabled && GetMagicQuantity() > 0 &&
                                       GetNumberOfFaceDownCards() >= 2 && 
                                       boardModel.boardState.numFlipsSinceLastFoundationMove >= 2 &&
                                       AreLastHintsDrawReset());

            if (shouldAddMagicHint)
            {
                return Hint.GetMagicHint();
            }

            if (GetNumberOfCardsInDrawPile() >= 1)
            {
                return Hint.GetDrawHint(boardModel.pileDraw.GetLastCard(), boardModel.pileDraw, boardModel.pileDiscard);
            }
            else if (GetNumberOfCardsInDiscardPile() >= 2)
            {
                return Hint.GetDeckResetHint(boardModel.pileDraw);
            }

            // With the draw pile empty and at most one discard card, magic is offered only when 3
            // or more face-down cards remain and currency is left; otherwise null is returned.
            bool shouldUseLastMagicBeforeEndingGame = (magicStateEnabled && GetMagicQuantity() > 0 && 
                                                       GetNumberOfCardsInDrawPile() == 0 && GetNumberOfCardsInDiscardPile() <= 1 && 
                                                       GetNumberOfFaceDownCards() >= 3);
            if (shouldUseLastMagicBeforeEndingGame)
            {
                return Hint.GetMagicHint();
            }

		    return null;
        }

        // it is used for scanning available hints after a move in order to determine
        // if game can be played only using deck. Magic hint is not included.
        private Hint GetAvailableHintWithoutMagic()
        {
            // Each branch adds exactly one entry to lastHintTypes: the hint's type, or null when
            // nothing applies.
            Hint hint = getAvailableCardMove();
            if (hint != null)
            {
                lastHintTypes.Add(hint.GetHintType());
                return hint;
            }

            if (GetNumberOfCardsInDrawPile() >= 1)
            {
                Hint hintFromDraw = Hint.GetDrawHint(boardModel.pileDraw.GetLastCard(), boardModel.pileDraw, boardModel.pileDiscard);
                lastHintTypes.Add(hintFromDraw.GetHintType());
                return hintFromDraw;
            }
            else if (GetNumberOfCardsInDiscardPile() >= 2)
            {
                Hint resetDeckHint = Hint.GetDeckResetHint(boardModel.pileDraw);
                lastHintTypes.Add(resetDeckHint.GetHintType());
                return resetDeckHint;
            }

            lastHintTypes.Add(null);
            return null;
        }

        /// <summary>
        /// True only when every buffered entry is DrawCard or ResetDeck and there are at least
        /// numberOfDeckMoves of them. Any null entry returns false at once. A card-move type leaves
        /// the count below the length. Example: 15 entries with one card move gives 14 against 15,
        /// so the result is false.
        /// </summary>
        private bool AreLastHintsDrawReset()
        {
            int numberOfDrawResetOrNullHints = 0;
            object[] lastHintTypes = this.lastHintTypes.ToArray();

            foreach (object hintTypeObj in lastHintTypes)
            {
                if (hintTypeObj != null)
                {
                    HintType hintType = (HintType)hintTypeObj;
                    
                    if (hintType == HintType.DrawCard || hintType == HintType.ResetDeck)
                    {
                        numberOfDrawResetOrNullHints++;
                    }
                }
                else
                {
                    return false;
                }
            }

            return (numberOfDrawResetOrNullHints == lastHintTypes.Length && numberOfDrawResetOrNullHints >= numberOfDeckMoves);
        }

        private int GetNumberOfCardsInDrawPile()
        {
            int cardsInDrawPile = 0;
            if (boardModel != null)
            {
                cardsInDrawPile = boardModel.pileDraw.GetCardsCount();
            }

            return cardsInDrawPile;
        }

        private int GetNumberOfCardsInDiscardPile()
        {
            int cardsInDiscardPile = 0;
            if (boardModel != null)
            {
                cardsInDiscardPile = boardModel.pileDiscard.GetCardsCount();
            }

            return cardsInDiscardPile;
        }

        private int GetMagicQuantity()
        {
            int magicQuantity = 0;
            // magicManager stays null until the provider event arrives, which yields 0 and blocks
            // both magic hints.
            if (magicManager != null)
            {
                magicQuantity = magicManager.GetAvailableCurrency();
            }

            return magicQuantity;
        }

        private int GetNumberOfFaceDownCards()
        {
            int numberOfFaceDownCards = 0;
            List<CardPileModel> piles = boardModel.pilesTableau;

            foreach(CardPileModel pile in piles)
            {
                // Only tableau piles are counted; the draw and discard piles are not included.
                numberOfFaceDownCards += pile.GetFaceDownCards().Count;
            }
            
            return numberOfFaceDownCards;
        }
    }
}
