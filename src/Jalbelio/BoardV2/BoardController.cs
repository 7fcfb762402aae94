/*
 * Validates and applies moves on a solitaire board whose BoardState holds four foundation and
 * seven tableau piles. ValidateMove passes undo payloads straight through, sends hints to
 * ValidateHint and sends everything else to a validator chosen by move type. The validators check
 * the rules through cardRules and also fill in the payload's piles, card list and indices. DoMove
 * then reads those fields, so tap, drag-end and deck-reset payloads must pass ValidateMove first.
 * cardRules is a public field the constructor does not set, so it must be assigned before any rule
 * check.
 */
using System.Collections.Generic;

namespace Jalbelio.BoardV2
{
    public class BoardController : SolitaireBoardComponent, IMoveValidator
    {
        /// <summary>
        /// These counts are handed to the BoardState constructor as the number of foundation and
        /// tableau piles.
        /// </summary>
        protected const int foundationCount = 4;
        protected const int tableauCount = 7;

        public ICardRules cardRules;
        public BoardState boardState;

        public BoardController(SolitaireBoardModel model) : base(model)
        {
            boardState = new BoardState(foundationCount, tableauCount);
        }

        /// <summary>
        /// Hints are checked before the type switch, so a hint is never validated by its move type.
        /// Types not listed in the switch are accepted unchanged.
        /// </summary>
        public bool ValidateMove(MovePayload movePayload)
        {
            if (movePayload.moveCardSource == MovePayload.Source.Undo)
            {
                return true;
            }

            if (movePayload.moveCardSource == MovePayload.Source.Hint)
            {
                return ValidateHint(movePayload);
            }

            switch (movePayload.moveCardType)
            {
                case MovePayload.Type.CardTap:
                    return ValidateCardTap(movePayload);

                case MovePayload.Type.PileToPile:
                    return ValidatePileToPile(movePayload);
                case MovePayload.Type.DrawDeckReset:
                    return ValidateDeckReset(movePayload);
                case MovePayload.Type.DragStart:
                    return ValidateDragStart(movePayload);
                case MovePayload.Type.DragEnd:
                    return ValidateDragEnd(movePayload);
                case MovePayload.Type.FaceUp:
                case MovePayload.Type.FaceDown:
                    return ValidateFaceChange(movePayload);

                default:
                    return true;
            }
        }

        /// <summary>
        /// Both indices start at the card's place in its source pile. On success the destination
        /// index becomes the destination's count, so the cards are appended on top. On failure the
        /// source is set but the destination is not.
        /// </summary>
        private bool ValidateCardTap(MovePayload movePayload)
        {
            Card tappedCard = movePayload.cards[0];

            Pile sourcePile = boardState.GetPileForCard(movePayload.cards[0]);
            movePayload.source = sourcePile;
            movePayload.sourceCardIndex = movePayload.destinationCardIndex = movePayload.source.GetCardIndex(movePayload.cards[0]);
            if (!cardRules.CanMoveCard(tappedCard, sourcePile))
            {
                return false;
            }

            // The card list is replaced by GetCardsBelow for the tapped card, so the cards lying
            // on it travel with it and FindPosition must place the whole run.
            if (movePayload.source.type == Pile.Type.Tableau)
            {
                movePayload.cards = movePayload.source.GetCardsBelow(tappedCard, true);
            }

            Pile destinationPile;
            bool canAddToDestination = FindPosition(movePayload.cards, sourcePile, out destinationPile);
            if (canAddToDestination)
            {
                movePayload.destination = destinationPile;
                movePayload.destinationCardIndex = movePayload.destination.cards.Count;
            }
            return canAddToDestination;
        }

        /// <summary>
        /// Player moves bring their own piles and indices and only face the card rules. Moves
        /// replayed by the history dealer get their source index looked up here and an append
        /// position at the destination. A card missing from its source pile throws instead of
        /// returning false.
        /// </summary>
        private bool ValidatePileToPile(MovePayload movePayload)
        {
            switch (movePayload.moveCardSource)
            {
                case MovePayload.Source.PlayerInput:
                    return cardRules.CanAddCards(movePayload.cards, movePayload.source, movePayload.destination);

                case MovePayload.Source.MoveHistoryDealer:
                    Card firstCard = movePayload.cards[0];
                    movePayload.sourceCardIndex = movePayload.source.GetCardIndex(firstCard);
                    if (movePayload.sourceCardIndex == -1)
                    {
                        throw new UnityEngine.UnityException("Could not find " + firstCard.ToString() + " in source pile " + movePayload.source.ToString());
                    }

                    //If undo drags a discard card back to the deckflip, we dont care about constraints
                    movePayload.destinationCardIndex = movePayload.destination.cards.Count;
                    // Sending a discard card back to the draw pile skips the rules and uses index
                    // 0 on both sides, so the card is inserted at the start of the draw pile
                    // instead of appended.
                    if (movePayload.source.type == Pile.Type.DeckDiscard && movePayload.destination.type == Pile.Type.DeckDraw)
                    {
                        movePayload.sourceCardIndex = 0;
                        movePayload.destinationCardIndex = 0;
                        return true;
                    }
                    else
                    {
                        return cardRules.CanAddCards(movePayload.cards, movePayload.source, movePayload.destination);
                    }

                default:
                    return true;
            }
        }

        /// <summary>
        /// Allowed only when the draw pile is empty and the discard pile is not; the whole discard
        /// pile then moves back to the draw pile.
        /// </summary>
        private bool ValidateDeckReset(MovePayload movePayload)
        {
            Pile deckDiscard = boardState.GetPile(Pile.Type.DeckDiscard, 0);
            Pile deckDraw = boardState.GetPile(Pile.Type.DeckDraw, 0);

            if (deckDraw.Count > 0)
            {
                return false;
            }

            // This is reached only with an empty draw pile, so it rejects the reset when the
            // discard pile is empty too.
            if (deckDiscard.Count == 0 && deckDraw.Count == 0)
            {
                return false;
            }

            // We want to move cards from deck tail to deck head
            // eg. 3 4 7
            // 7 will be first to move, 3 will be last to move
            movePayload.cards = new List<Card>();
            // Inserting each card at index 0 reverses the order: a discard pile of 3 4 7 gives the
            // list 7 4 3.
            foreach (Card c in deckDiscard.cards)
            {
                movePayload.cards.Insert(0, c);
            }

            movePayload.source = deckDiscard;
            // The last list entry is the discard pile's first card (3 in the example), so the
            // source index is that card's place in the discard pile.
            movePayload.sourceCardIndex = movePayload.source.GetCardIndex(movePayload.cards[movePayload.cards.Count - 1]);

            movePayload.destination = deckDraw;
            movePayload.destinationCardIndex = movePayload.destination.cards.Count;

            return true;
        }

        /// <summary>
        /// Source and destination are both set to the card's own pile at the same index, so a drag
        /// in progress describes a move onto itself. Cards on the draw pile can never be dragged,
        /// even when the rules let them move.
        /// </summary>
        private bool ValidateDragStart(MovePayload movePayload)
        {
            Card tappedCard = movePayload.cards[0];

            Pile sourcePile = boardState.GetPileForCard(movePayload.cards[0]);
            movePayload.source = movePayload.destination = sourcePile;
            movePayload.sourceCardIndex = movePayload.destinationCardIndex = movePayload.source.GetCardIndex(movePayload.cards[0]);
            if (movePayload.source.type == Pile.Type.Tableau)
            {
                movePayload.cards = sourcePile.GetCardsBelow(tappedCard, true);
            }

            if (!cardRules.CanMoveCard(tappedCard, sourcePile))
            {
                return false;
            }

            if (movePayload.source.type == Pile.Type.DeckDraw)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The payload is first reset to the card's own pile, as in ValidateDragStart. myBoardView
        /// then reports the pile views that the card's RectTransform overlaps, and each one whose
        /// pile cardRules accepts becomes a candidate. No candidate means failure and a single
        /// candidate is taken directly. With several candidates, the pile view nearest the card in
        /// world space wins. The destination index is always the destination's card count.
        /// </summary>
        private bool ValidateDragEnd(MovePayload movePayload)
        {
            Card tappedCard = movePayload.cards[0];

            Pile sourcePile = boardState.GetPileForCard(movePayload.cards[0]);
            movePayload.source = movePayload.destination = sourcePile;
            movePayload.sourceCardIndex = movePayload.destinationCardIndex = movePayload.source.GetCardIndex(movePayload.cards[0]);

            if (movePayload.source.type == Pile.Type.Tableau)
            {
                movePayload.cards = sourcePile.GetCardsBelow(tappedCard, true);
            }
            CardView cv = myBoardView.GetCardView(tappedCard);

            List<PileView> overlappedPiles;
            List<PileView> candidatePiles = new List<PileView>();

            if (myBoardView.ValidateDragAndDrop(cv.GetComponent<UnityEngine.RectTransform>(), out overlappedPiles))
            {
                foreach (PileView pv in overlappedPiles)
                {
                    if (cardRules.CanAddCards(movePayload.cards, sourcePile, pv.myPile))
                    {
                        candidatePiles.Add(pv);
                    }
                }

                if (candidatePiles.Count == 0)
                {
                    return false;
                }

                if (candidatePiles.Count == 1)
                {
                    movePayload.destination = candidatePiles[0].myPile;
                    movePayload.destinationCardIndex = movePayload.destination.cards.Count;
                    return true;
                }

                // This starts above any real distance, so the first candidate always becomes
                // closest. Because the test is strict, ties keep the earlier candidate.
                float MIN = int.MaxValue;
                PileView closest = null;

                foreach (PileView pv in candidatePiles)
                {
                    float dist = UnityEngine.Vector3.Distance(cv.transform.position, pv.transform.position);

                    if (dist < MIN)
                    {
                        MIN = dist;
                        closest = pv;
                    }
                }

                movePayload.destination = closest.myPile;
                movePayload.destinationCardIndex = movePayload.destination.cards.Count;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Cards still in the Initial pile cannot flip. A flip is accepted only if it changes the
        /// first card's face: FaceUp needs a face-down card and FaceDown a face-up one.
        /// </summary>
        private bool ValidateFaceChange(MovePayload movePayload)
        {
            if (movePayload.source.type == Pile.Type.Initial)
            {
                return false;
            }

            if (movePayload.moveCardType == MovePayload.Type.FaceUp)
            {
                return movePayload.cards[0].face == Card.Face.Down;
            }
            else if (movePayload.moveCardType == MovePayload.Type.FaceDown)
            {
                return movePayload.cards[0].face == Card.Face.Up;
            }
            return false;
        }

        /// <summary>
        /// The cast throws InvalidCastException if the payload is not a Hint. Card-move hints get a
        /// source index and an append position like a normal move. Every hint is accepted, and
        /// DoMove ignores hints, so they never change the board.
        /// </summary>
        private bool ValidateHint(MovePayload movePayload)
        {
            Jalbelio.BoardV2.Hint.Hint hint = (Jalbelio.BoardV2.Hint.Hint)movePayload;
            if (hint.type == HintPowerUp.HintType.CardMove)
            {
                movePayload.sourceCardIndex = movePayload.source.GetCardIndex(movePayload.cards[0]);
                movePayload.destinationCardIndex = movePayload.destination.cards.Count;
            }

            return true;
        }

        /// <summary>
        /// Cards tapped on the draw pile always go to the discard pile with no rules check.
        /// Otherwise foundations are tried before tableau piles, and the first pile that cardRules
        /// accepts wins. The destination stays null when no pile accepts the cards.
        /// </summary>
        private bool FindPosition(List<Card> tappedCards, Pile fromPile, out Pile destination)
        {
            if (fromPile.type == Pile.Type.DeckDraw)
            {
                destination = boardState.GetPile(Pile.Type.DeckDiscard, 0);
                return true;
            }

            destination = null;
            List<Pile> candidates = new List<Pile>();
            candidates.AddRange(boardState.GetFoundations());
            candidates.AddRange(boardState.GetTableauPiles());

            foreach (Pile p in candidates)
            {
                if (cardRules.CanAddCards(tappedCards, fromPile, p))
                {
                    destination = p;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For plain moves the cards are removed from the source and inserted into the destination
        /// at destinationCardIndex. Both piles are then marked dirty so their positions and heights
        /// are recomputed.
        /// </summary>
        public void DoMove(MovePayload movePayload)
        {
            if (movePayload.moveCardSource == MovePayload.Source.Hint)
            {
                return;
            }

            switch (movePayload.moveCardType)
            {
                case MovePayload.Type.PileToPile:
                case MovePayload.Type.DrawDeckReset:
                case MovePayload.Type.DragEnd:
                case MovePayload.Type.CardTap:
                case MovePayload.Type.LightCardGrow:

                    // A negative index, such as the -1 that GetCardIndex gives for a missing card,
                    // throws before either pile is changed.
                    if (movePayload.destinationCardIndex >= 0 && movePayload.sourceCardIndex >= 0)
                    {
                        movePayload.source.RemoveCards(movePayload.cards);
                        movePayload.destination.AddCardsAtIndex(movePayload.cards, movePayload.destinationCardIndex);

                        movePayload.source.localCardPositionsAreDirty = true;
                        movePayload.destination.localCardPositionsAreDirty = true;

                        movePayload.source.heightIsDirty = true;
                        movePayload.destination.heightIsDirty = true;
                    }
                    else
                    {
                        throw new UnityEngine.UnityException
                        ("Received incorrect indices in DoMove! Payload " + movePayload.ToString());
                    }
                    break;

                case MovePayload.Type.FaceDown:
                    // The flip changes the card object held by the source pile, found through
                    // GetCard, and marks only the source pile dirty.
                    movePayload.source.GetCard(movePayload.cards[0]).face = Card.Face.Down;

                    movePayload.source.localCardPositionsAreDirty = true;
                    movePayload.source.heightIsDirty = true;
                    break;

                case MovePayload.Type.FaceUp:
                    movePayload.source.GetCard(movePayload.cards[0]).face = Card.Face.Up;

                    movePayload.source.localCardPositionsAreDirty = true;
                    movePayload.source.heightIsDirty = true;
                    break;

                case MovePayload.Type.Magic:
                case MovePayload.Type.FreeMagic:
                    if (movePayload.cards[0].AsLightCard != null)
                    {
                    }
                    else
                    {
                        // Magic moves append with AddCards instead of inserting at an index, so
                        // they need no indices from validation.
                        movePayload.source.RemoveCards(movePayload.cards);
                        movePayload.destination.AddCards(movePayload.cards);

                        movePayload.source.localCardPositionsAreDirty = true;
                        movePayload.destination.localCardPositionsAreDirty = true;

                        movePayload.source.heightIsDirty = true;
                        movePayload.destination.heightIsDirty = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// The reference is dropped after clearing, so the controller cannot validate or apply
        /// moves after release.
        /// </summary>
        protected override void CustomRelease()
        {
            boardState.Clear();
            boardState = null;
        }
    }
}
