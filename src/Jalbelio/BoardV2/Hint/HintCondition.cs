/*
 * Defines the rules a hint strategy can test to find a suggested move. Pile-based rules override
 * EvaluatePiles for a given pair of piles and check the move with the board's cardRules before
 * building a card hint. The others implement IHintCondition and look at draw and discard counts,
 * deck resets, currency amounts and the recorded hint history. A rule returns a pooled Hint, or
 * null when it doesn't apply.
 */
using UnityEngine;
using Jalbelio.Currencies;
using Jalbelio.Events;
using System.Collections.Generic;

namespace Jalbelio.BoardV2.Hint
{
    public class HintCondition
    {
        public class CardsToFoundation : FoundationHintCondition
        {
            protected override Hint EvaluatePiles(Pile firstPile, Pile foundationPile, SolitaireBoardModel boardModel)
            {
                // Only the last card of the source pile is considered; an empty pile yields no
                // hint.
                Card card = firstPile.GetLastCard();

                if (card == null)
                {
                    return null;
                }

                // Both the pick-up rule and the drop rule must pass before the card is suggested.
                bool validMove = boardModel.boardController.cardRules.CanMoveCard(card, firstPile) &&
                                 boardModel.boardController.cardRules.CanAddCards(new List<Card> {card}, firstPile, foundationPile);

                if (validMove)
                {
                    return Hint.CardHint(card, firstPile, foundationPile);
                }

                return null;
            }
        }

        public class UnlockCardOrEmptySpace : TableauHintCondition
        {
            protected override Hint EvaluatePiles(Pile firstPile, Pile secondPile, SolitaireBoardModel boardModel)
            {
                // The candidate is the first face-up card in the source pile's order. A null last
                // card on the target pile means that pile is empty, so this rule never suggests a
                // move onto an empty pile.
                Card firstVisibleCard = firstPile.GetFirstCard(Card.Face.Up);
                Card lastCard = secondPile.GetLastCard();

                if (firstVisibleCard == null || lastCard == null)
                    return null;
                
                bool validMove = boardModel.boardController.cardRules.CanMoveCard(firstVisibleCard, firstPile) &&
                                 boardModel.boardController.cardRules.CanAddCards(new List<Card> {firstVisibleCard}, firstPile, secondPile);

                if (!validMove)
                    return null;

                // True when the first face-up card is also the pile's first card, meaning no
                // face-down cards come before it.
                var isBottomCard = firstVisibleCard == firstPile.cards[0];
                bool canMoveToBottom = isBottomCard && secondPile.Count > 0;
                bool isKing = firstVisibleCard is PlayingCard &&
                (firstVisibleCard.AsPlayingCard.value == PlayingCard.Value.King);
                bool isNotBottomCard = !isBottomCard;
                // Suggested when the card is the pile's first card, or when it is not a king and
                // has cards before it. Example: a pile of face-down, 7, 6 has the 7 as its first
                // face-up card, not first overall and not a king, so the 7 is suggested if the
                // rules allow it onto secondPile. A king with cards before it is left to
                // MoveKingFromPile.
                if ((canMoveToBottom || !isKing && isNotBottomCard))
                {
                    return Hint.CardHint(firstVisibleCard, firstPile, secondPile);
                }

                return null;
            }
        }

        public class MoveKingFromPile : TableauHintCondition
        {
            protected override Hint EvaluatePiles(Pile firstPile, Pile secondPile, SolitaireBoardModel boardModel)
            {
                Card firstVisibleCard = firstPile.GetFirstCard(Card.Face.Up);

                if (firstVisibleCard == null)
                    return null;
                
                bool validMove = boardModel.boardController.cardRules.CanMoveCard(firstVisibleCard, firstPile) &&
                                 boardModel.boardController.cardRules.CanAddCards(new List<Card> {firstVisibleCard}, firstPile, secondPile);

                if (!validMove)
                    return null;

                // Skips cards whose IsValid is false to reach the nearest valid card returned by
                // GetCardAbove.
                Card cardAboveTheKing = firstPile.GetCardAbove(firstVisibleCard);
                while(cardAboveTheKing != null && !cardAboveTheKing.IsValid) {
                    cardAboveTheKing = firstPile.GetCardAbove(cardAboveTheKing);
                }

                bool isKing = firstVisibleCard is PlayingCard && (firstVisibleCard.AsPlayingCard.value == PlayingCard.Value.King);
                bool cardAboveTheKingIsFaceDown = cardAboveTheKing != null && cardAboveTheKing.face == Card.Face.Down;
                // Only a king whose nearest valid neighbour is face-down is suggested. With no
                // such neighbour the result is null.
                if (isKing && cardAboveTheKingIsFaceDown)
                {
                    return Hint.CardHint(firstVisibleCard, firstPile, secondPile);
                }

                return null;
            }
        }

        public class MoveKingFromDiscard : DiscardHintCondition
        {
            protected override Hint EvaluatePiles(Pile discardPile, Pile secondPile, SolitaireBoardModel boardModel)
            {
                var discardCard = discardPile.GetLastCard();
                
                if (discardCard == null)
                    return null;

                // Unlike MoveCardFromDiscard, this rule applies only when a king is on top of the
                // discard pile.
                bool isKing = discardCard is PlayingCard &&
                              (discardCard.AsPlayingCard.value == PlayingCard.Value.King);

                if (!isKing)
                    return null;
                
                var validMove = boardModel.boardController.cardRules.CanMoveCard(discardCard, discardPile) &&
                                boardModel.boardController.cardRules.CanAddCards(new List<Card> {discardCard}, discardPile, secondPile);

                if (validMove)
                {
                    return Hint.CardHint(discardCard, discardPile, secondPile);
                }

                return null;
            }
        }

        public class MoveCardFromDiscard : DiscardHintCondition
        {
            protected override Hint EvaluatePiles(Pile discardPile, Pile secondPile, SolitaireBoardModel boardModel)
            {
                var discardCard = discardPile.GetLastCard();

                if (discardCard == null)
                    return null;

                // Any top discard card that the rules allow onto secondPile is suggested.
                var validMove = boardModel.boardController.cardRules.CanMoveCard(discardCard, discardPile) &&
                                boardModel.boardController.cardRules.CanAddCards(new List<Card> {discardCard}, discardPile, secondPile);

                if (!validMove)
                    return null;

                return Hint.CardHint(discardCard, discardPile, secondPile);
            }
        }


        // Not handled by Hint Strategy, used for cases without piles
        public class MagicAfterDeckReset : IHintCondition
        {
            public Hint Evaluate(SolitaireBoardModel boardModel)
            {
                // Requires more than one deck reset since the last foundation move, so at least
                // two.
                bool isDeckResetAvailable = boardModel.managers.playerGameData.deckResetCountSinceLastFoundationMove > 1;         
                
                if (isDeckResetAvailable && boardModel.managers.magicManager.CanUseMagic())
                {
                    return Hint.MagicHint();
                }

                return null;
            }
        }

        public class DrawCard : IHintCondition
        {
            public Hint Evaluate(SolitaireBoardModel boardModel)
            {
                Pile draw = boardModel.boardController.boardState.GetDrawPile();
                Pile discard = boardModel.boardController.boardState.GetDiscardPile();

                var drawCardCount = draw.Count;

                // Whenever the draw pile has any cards, its last card is suggested as a draw onto
                // the discard pile.
                if (drawCardCount >= 1)
                {
                    return Hint.DrawHint(draw.GetLastCard(), draw, discard);
                }

                return null;
            }
        }

        public class DeckReset : IHintCondition
        {
            public Hint Evaluate(SolitaireBoardModel boardModel)
            {
                Pile discard = boardModel.boardController.boardState.GetDiscardPile();
                var discardCount = discard.Count;

                // A reset is suggested once the discard pile holds at least two cards. The draw
                // pile count isn't checked here.
                if (discardCount >= 2)
                {
                    return Hint.DeckResetHint();
                }

                return null;
            }
        }

        public class MagicWhenDrawIsEmpty : IHintCondition
        {
            public Hint Evaluate(SolitaireBoardModel boardModel)
            {
                Pile draw = boardModel.boardController.boardState.GetDrawPile();
                Pile discard = boardModel.boardController.boardState.GetDiscardPile();

                var discardCount = discard.Count;
                var drawCount = draw.Count;

                // Example: with an empty draw pile and one discard card, magic is offered. With
                // two discard cards this returns null, and DeckReset's threshold is met instead.
                if (discardCount <= 1 && drawCount == 0)
                {
                    return Hint.MagicHint();
                }

                return null;
            }
        }

        public class HasPowerupAndFacedownCardsAfterDeckreset : IHintCondition
        {
            public Hint Evaluate(SolitaireBoardModel boardModel)
            {
                // this is a sanity check to catch an edge case where a new user gets a 50/50 hint after the tutorial with magic missing
                // ie, neither hint is shown as they don't match the old hint or the magic-after-deckreset hint
                int reshuffleQuantity = -1;
                int magicQuantity = -1;
                // The replies are read from variables that the callbacks set, so this relies on
                // the callbacks running during Publish. Magic still at -1 throws. Reshuffle still
                // at -1 simply counts as none available.
                EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>(
                    (int magic, int timestamp) =>
                    {
                        magicQuantity = magic;
                    }));
                EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Reshuffle>(
                    (int reshuffle, int timestamp) =>
                    {
                        reshuffleQuantity = reshuffle;
                    }));
                if (magicQuantity == -1)
                {
                    throw new UnityEngine.UnityException("Did not get magic manager when checking magic hint!");
                }

                int turnsWithoutEarningAMove = 2;

                // Example: 5 draw and 3 discard cards give 8, so effectiveCount is 10, and the
                // last 10 recorded hint types must all be DrawCard or ResetDeck (null entries
                // pass). A total of 0 or 1 is used unchanged.
                var drawAndDiscardCount = boardModel.boardController.boardState.GetDrawPileCardsCount() +
                                          boardModel.boardController.boardState.GetDiscardPileCardsCount();
                //to count the deck reset into the number of moves, we need to add 2: 1 for the deck reset move, 1 for the draw move that came before it
                var effectiveCount = drawAndDiscardCount <= 1 ? drawAndDiscardCount : drawAndDiscardCount +
                    turnsWithoutEarningAMove;

                bool canMagic = magicQuantity > 0;
                var canReshuffle = reshuffleQuantity > 0;
                bool hasAtLeastTwoFaceDownCardsInTableau =
                    boardModel.boardController.boardState.TableauCardCount(Card.Face.Down) >= 2;
                // An effectiveCount of 0 short-circuits to true, which also keeps
                // AreLastHintsOfType from throwing on 0. If fewer entries are recorded than
                // effectiveCount, the check returns false.
                bool facedownPrerequisitesMet =
                    effectiveCount == 0 || boardModel.managers.hintManager.AreLastHintsOfType(
                        new List<HintPowerUp.HintType>
                        {
                            HintPowerUp.HintType.DrawCard,
                            HintPowerUp.HintType.ResetDeck
                        }, effectiveCount);

                // Also needs at least two face-down tableau cards. A reshuffle hint is returned
                // only when magic is out and reshuffle is available; the other three currency
                // combinations return a magic hint.
                if (hasAtLeastTwoFaceDownCardsInTableau && facedownPrerequisitesMet)
                {
                    if (!canMagic && canReshuffle)
                        return Hint.ReshuffleHint();
                    if (canMagic && canReshuffle)
                        return Hint.MagicHint();

                    if (!canMagic && !canReshuffle)
                        return Hint.MagicHint();
                    if (canMagic && !canReshuffle)
                        return Hint.MagicHint();

                }
                return null;
            }
        }

        public class HasMagicAndFacedownCardsAfterDeckreset : IHintCondition
        {
            public Hint Evaluate(SolitaireBoardModel boardModel)
            {
                // this is a sanity check to catch an edge case where a new user gets a 50/50 hint after the tutorial with magic missing
                // ie, neither hint is shown as they don't match the old hint or the magic-after-deckreset hint
                int magicQuantity = -1;
                EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>(
                    (int magic, int timestamp) =>
                    {
                        magicQuantity = magic;
                    }));
                // This is the same currency read as in the reshuffle variant; -1 means no reply
                // arrived.
                if (magicQuantity == -1)
                {
                    throw new UnityEngine.UnityException("Did not get magic manager when checking magic hint!");
                }

                int turnsWithoutEarningAMove = 2;

                var drawAndDiscardCount = boardModel.boardController.boardState.GetDrawPileCardsCount() +
                                          boardModel.boardController.boardState.GetDiscardPileCardsCount();
                //to count the deck reset into the number of moves, we need to add 2: 1 for the deck reset move, 1 for the draw move that came before it
                var effectiveCount = drawAndDiscardCount <= 1 ? drawAndDiscardCount : drawAndDiscardCount +
                    turnsWithoutEarningAMove;

                bool canMagic = magicQuantity > 0;
                bool hasAtLeastTwoFaceDownCardsInTableau =
                    boardModel.boardController.boardState.TableauCardCount(Card.Face.Down) >= 2;
                bool facedownPrerequisitesMet =
                    effectiveCount == 0 || boardModel.managers.hintManager.AreLastHintsOfType(
                        new List<HintPowerUp.HintType>
                        {
                            HintPowerUp.HintType.DrawCard,
                            HintPowerUp.HintType.ResetDeck
                        }, effectiveCount);

                // Both branches return a magic hint, so the magic amount only matters for the -1
                // check above.
                if (hasAtLeastTwoFaceDownCardsInTableau && facedownPrerequisitesMet)
                {
                    if (canMagic)
                        return Hint.MagicHint();
                    if (!canMagic)
                        return Hint.MagicHint();

                }
                return null;
            }
        }
    }
}
