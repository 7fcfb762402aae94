/*
 * Tightens the basement Klondike rules on which cards may be picked up, so that nothing can leave
 * a foundation once it has been placed there.
 */
using UnityEngine;
using Jalbelio.BoardV2;

namespace Jalbelio.Tower.Basement
{
    public class BasementKlondikeCardRulesOneWayFoundations : BasementKlondikeCardRules
    {
        public BasementKlondikeCardRulesOneWayFoundations()
        {

        }

        /// <summary>
        /// The card must sit in fromPile. The draw pile allows only its top card, in either face.
        /// The discard pile allows only its top card, and only when it is face up and interactable.
        /// Other non-foundation piles allow any face-up interactable card, not just the top one.
        /// </summary>
        public override bool CanMoveCard(Card card, Pile fromPile)
        {
			bool interactable = true;

			if (!fromPile.HasCard(card))
            {
                return false;
            }

            if (fromPile.type == Pile.Type.DeckDraw)
            {
                return fromPile.GetCardIndex(card) == fromPile.Count - 1;
            }
            else if (fromPile.type == Pile.Type.DeckDiscard)
            {
                return fromPile.GetCardIndex(card) == fromPile.Count - 1 &&
                    (card.face == Card.Face.Up) &&
                    (card.interactable == interactable);
            }
            // cannot move cards from the foundations
            else if (fromPile.type == Pile.Type.Foundation)
            {
                return false;
            }
            else
            {
                return (card.face == Card.Face.Up) && (card.interactable == interactable);
            }
		}
    }
}
