using System.Collections.Generic;

namespace Jalbelio.BoardV2
{
    public interface ICardRules
    {
        /// <summary>
        /// The source comes before the destination here, the opposite of
        /// AlraVex.ICardRules.CanAddCards.
        /// </summary>
        bool CanAddCards(List<Card> cards,
            Pile fromPile,
            Pile toPile);

        bool CanMoveCard(Card card,
            Pile fromPile);
    }
}
