/*
 * Board state with one extra light deck pile, built after the base piles and reached through
 * GetLightDeckPile. Clone rebuilds the state from the same pile counts, then copies every card
 * into the matching pile.
 */
using System.Collections.Generic;

namespace Jalbelio.BoardV2
{
    public class BasementBoardState : BoardState
    {
        public BasementBoardState(int foundationPileCount, int tableauPileCount) : base(foundationPileCount, tableauPileCount)
        {

        }

        protected override void CreatePiles()
        {
            base.CreatePiles();
            // Exactly one light deck pile is added, which is why GetLightDeckPile reads index 0.
            pileDictionary.Add(Pile.Type.LightDeck, new List<Pile>() { new Pile.LightDeck() });

        }

        public override BoardState Clone()
        {
            BasementBoardState clone = new BasementBoardState(foundationPileCount, tableauPileCount);

            clone.cards = new List<Card>();

            foreach(KeyValuePair<Pile.Type, List<Pile>> kvpair in this.pileDictionary)
            {
                if(kvpair.Value.Count > 0)
                {
                    for(int i = 0; i < kvpair.Value.Count; i++)
                    {
                        foreach(Card card in kvpair.Value[i].cards)
                        {
                            Card cardToAdd = card.Clone();
                            clone.cards.Add(cardToAdd);
                            // The same copied card goes into both the card list and the pile, so
                            // they share one object. This relies on the clone having this state's
                            // pile keys and counts.
                            clone.pileDictionary[kvpair.Key][i].AddCard(cardToAdd);
                        }
                    }
                }
            }

            return clone;
        }

        public Pile GetLightDeckPile()
        {
            return pileDictionary[Pile.Type.LightDeck][0];
        }

        
    }
}
