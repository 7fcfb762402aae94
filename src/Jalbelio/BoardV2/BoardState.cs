/*
 * Holds a solitaire board's piles and a master list of its cards, and each Card placed in a pile
 * is also an entry of that list. The constructor builds the pile slots through CreatePiles.
 * AddCards fills the master list and the initial or light-deck pile, and the lookup methods find
 * piles by type, index or suit. Clone makes an independent deep copy, and CopyFrom later writes
 * such a copy's layout back into this state by matching cards with Card.Matches, so this state's
 * own Card objects are re-sorted into piles rather than replaced.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.BoardV2
{
    /// <summary>
    /// Stores all piles and their cards. It's purpose is to also have the ability to copy its current state so it can be compared with a previous one.
    /// </summary>
    public class BoardState
    {
        /// <summary>
        /// Each pile type maps to its piles in index order: one pile per count for Foundation and
        /// Tableau, and a single pile at index 0 for the other types created here.
        /// </summary>
        protected Dictionary<Pile.Type, List<Pile>> pileDictionary;
        public int foundationPileCount;
        public int tableauPileCount;
        /// <summary>
        /// Master list of the board's cards; it is null until AddCards or Clone sets it, and
        /// GetCard and GetAllCards search it rather than the piles.
        /// </summary>
        protected List<Card> cards;

        public BoardState(int foundationPileCount, int tableauPileCount)
        {
            this.foundationPileCount = foundationPileCount;
            this.tableauPileCount = tableauPileCount;
            CreatePiles();
        }

        /// <summary>
        /// Walks every pile of every type, clones each card and adds the copy both to the new
        /// master list and to the pile with the same type and index in the new state. The new state
        /// comes from the base constructor, so a pile type that only an override of CreatePiles
        /// adds has no slot there, and the indexer throws KeyNotFoundException. Cards that sit in
        /// the master list but in no pile are not copied.
        /// </summary>
        public virtual BoardState Clone()
        {
            BoardState newBoardState = new BoardState(foundationPileCount, tableauPileCount);
            newBoardState.cards = new List<Card>();
            foreach (KeyValuePair<Pile.Type, List<Pile>> keyPair in pileDictionary)
            {
                if (keyPair.Value.Count > 0)
                {
                    for (int a = 0; a < keyPair.Value.Count; a++)
                    {
                        foreach (Card card in keyPair.Value[a].cards)
                        {
                            Card copy = card.Clone() as Card;
                            newBoardState.cards.Add(copy);
                            newBoardState.pileDictionary[keyPair.Key][a].AddCard(copy);
                        }

                    }
                }
            }

            return newBoardState;
        }

        /// <summary>
        /// Makes this state match fromCopy: for each pile type it clears the counterpart pile here
        /// and refills it with this state's own instances found by GetCard, copying face and
        /// interactable from the source card. Every lookup scans the whole master list, so the cost
        /// grows with the square of the card count.
        /// </summary>
        public void CopyFrom(BoardState fromCopy)
        {
            // The guards compare only the total card count and the number of pile types, not the
            // number of piles per type.
            if (this.cards.Count != fromCopy.cards.Count)
                throw new UnityException("Trying to copy board state but card count does not match!");
            if (this.pileDictionary.Count != fromCopy.pileDictionary.Count)
                throw new UnityException("Trying to copy board state but pile count does not match!");
            Card toCopyCard;

            foreach (KeyValuePair<Pile.Type, List<Pile>> keyValuePair in fromCopy.pileDictionary)
            {
                Pile.Type pileType = keyValuePair.Key;
                List<Pile> fromCopyPiles = keyValuePair.Value;
                switch (pileType)
                {
                    case Pile.Type.Foundation:
                        //copy foundation
                        foreach (Pile.Foundation fromCopyFoundationPile in fromCopyPiles)
                        {
                            // Foundations are paired by suit rather than list position, so a
                            // source suit this state lacks makes GetFoundation throw.
                            Pile.Foundation currentPile = (Pile.Foundation)GetFoundation(fromCopyFoundationPile.suit);
                            currentPile.cards.Clear();
                            foreach (Card card in fromCopyFoundationPile.cards)
                            {
                                // GetCard throws unless exactly one card here matches, so both
                                // states must hold the same set of distinct cards.
                                toCopyCard = GetCard(card);
                                toCopyCard.face = card.face;
                                toCopyCard.interactable = card.interactable;
                                currentPile.AddCard(toCopyCard);
                            }
                        }
                        break;
                    case Pile.Type.Tableau:
                        //copy tableau
                        foreach (Pile.Tableau fromCopyTableauPile in fromCopyPiles)
                        {
                            // Tableaus are paired by their index field, and an index beyond this
                            // state's tableau count throws ArgumentOutOfRangeException.
                            Pile.Tableau currentPile = (Pile.Tableau)GetTableauPiles()[fromCopyTableauPile.index];
                            currentPile.cards.Clear();
                            foreach (Card card in fromCopyTableauPile.cards)
                            {
                                toCopyCard = GetCard(card);
                                toCopyCard.face = card.face;
                                toCopyCard.interactable = card.interactable;
                                currentPile.AddCard(toCopyCard);
                            }
                        }
                        break;
                    case Pile.Type.DeckDiscard:
                        //copy discard pile
                        Pile discardPile = fromCopyPiles[0];
                        Pile currentDiscardPile = GetDiscardPile();
                        currentDiscardPile.cards.Clear();
                        foreach (Card card in discardPile.cards)
                        {
                            toCopyCard = GetCard(card);
                            toCopyCard.face = card.face;
                            toCopyCard.interactable = card.interactable;
                            currentDiscardPile.AddCard(toCopyCard);
                        }
                        break;
                    case Pile.Type.DeckDraw:
                        //copy draw pile
                        Pile drawPile = fromCopyPiles[0];
                        Pile currentDrawPile = GetDrawPile();
                        currentDrawPile.cards.Clear();
                        foreach (Card card in drawPile.cards)
                        {
                            toCopyCard = GetCard(card);
                            toCopyCard.face = card.face;
                            toCopyCard.interactable = card.interactable;
                            currentDrawPile.AddCard(toCopyCard);
                        }
                        break;
                    case Pile.Type.LightDeck:
                        //copy light deck
                        Pile lightDeckPile = fromCopyPiles[0];
                        Pile currentLightDeckPile = GetPile(Pile.Type.LightDeck);
                        currentLightDeckPile.cards.Clear();
                        foreach (Card card in lightDeckPile.cards)
                        {
                            toCopyCard = GetCard(card);
                            toCopyCard.face = card.face;
                            toCopyCard.interactable = card.interactable;
                            currentLightDeckPile.AddCard(toCopyCard);
                        }
                        break;
                    // The Initial pile lands here, so its contents in this state are neither
                    // cleared nor refilled.
                    default:
                        //don't copy specific type piles
                        break;
                }
            }
        }

        /// <summary>
        /// Gives each foundation its suit by position: a foundationPileCount of 2 yields Heart and
        /// Club, and a count above 4 indexes past the array and throws IndexOutOfRangeException.
        /// </summary>
        private static PlayingCard.Suit[] leftToRightOrder = new PlayingCard.Suit[] {
            PlayingCard.Suit.Heart,
            PlayingCard.Suit.Club,
            PlayingCard.Suit.Diamond,
            PlayingCard.Suit.Spade,
        };
        /// <summary>
        /// Runs from the base constructor, before any subclass constructor body. The base version
        /// adds no LightDeck entry, so GetPile(Pile.Type.LightDeck) returns null and a light-deck
        /// AddCards throws unless an override adds one.
        /// </summary>
        protected virtual void CreatePiles()
        {
            pileDictionary = new Dictionary<Pile.Type, List<Pile>>();
            pileDictionary.Add(Pile.Type.Initial, new List<Pile>() { new Pile.InitialPile() });
            //create Foundations
            List<Pile> foundationPiles = new List<Pile>();
            for (int i = 0; i < foundationPileCount; i++)
            {
                PlayingCard.Suit suit = leftToRightOrder[i];
                foundationPiles.Add(new Pile.Foundation(suit));
            }
            pileDictionary.Add(Pile.Type.Foundation, foundationPiles);
            //create Tableaus
            List<Pile> tableauPiles = new List<Pile>();
            for (int i = 0; i < tableauPileCount; i++)
            {
                tableauPiles.Add(new Pile.Tableau(i));
            }
            pileDictionary.Add(Pile.Type.Tableau, tableauPiles);
            //create Discard and Draw Pile
            pileDictionary.Add(Pile.Type.DeckDiscard, new List<Pile>() { new Pile.DeckDiscard() });
            pileDictionary.Add(Pile.Type.DeckDraw, new List<Pile>() { new Pile.DeckDraw() });
        }

        /// <summary>
        /// Always appends cardsToAdd to the master list. With a shuffler and Pile.Type.Initial, it
        /// shuffles the whole master list in place, cards from earlier calls included, and adds all
        /// of it to the initial pile. With no shuffler and Pile.Type.LightDeck, it adds only the
        /// new cards, unshuffled. Any other combination records the cards without placing them.
        /// </summary>
        public void AddCards(List<Card> cardsToAdd, Pile.Type pileType, Shuffler<Card> shuffler)
        {
            if (cards == null)
                cards = new List<Card>();
            cards.AddRange(cardsToAdd);
            if (shuffler != null && pileType == Pile.Type.Initial)
            {
                shuffler.ShuffleList(cards);
                pileDictionary[Pile.Type.Initial][0].AddCards(cards);
            }
            if (shuffler == null && pileType == Pile.Type.LightDeck)
            {
                pileDictionary[Pile.Type.LightDeck][0].AddCards(cardsToAdd);
            }

        }

        /// <summary>
        /// Returns the live list rather than a copy; it is null before the first AddCards and after
        /// Clear.
        /// </summary>
        public List<Card> GetAllCards()
        {
            return cards;
        }

        /// <summary>
        /// Filled per type on first request and never refreshed, not even by Clear, so cards added
        /// after that request are missing from the cached list, which every caller shares.
        /// </summary>
        private Dictionary<Card.Type, List<Card>> cachedCards = new Dictionary<Card.Type, List<Card>>();

        public List<Card> GetAllCards(Card.Type cardType)
        {
            if (cachedCards.ContainsKey(cardType))
            {
                return cachedCards[cardType];
            }
            List<Card> cardsWithCardType = new List<Card>();
            foreach (Card card in cards)
            {
                if (card.cardType == cardType)
                {
                    cardsWithCardType.Add(card);
                }
            }
            cachedCards.Add(cardType, cardsWithCardType);
            return cardsWithCardType;
        }

        /// <summary>
        /// Returns null instead of throwing when the type has no entry or the index falls outside
        /// 0..Count-1.
        /// </summary>
        public Pile GetPile(Pile.Type pileType, int index = 0)
        {
            if (!pileDictionary.ContainsKey(pileType))
                return null;
            List<Pile> piles = pileDictionary[pileType];
            if (index >= 0 && index < piles.Count)
                return piles[index];
            return null;
        }

        /// <summary>
        /// Searches in dictionary enumeration order, the initial pile included, and returns the
        /// first pile holding a card that Matches c, or null if none does.
        /// </summary>
        public Pile GetPileForCard(Card c)
        {
            foreach (var item in pileDictionary)
            {
                foreach (Pile pile in item.Value)
                {
                    foreach (Card card in pile.cards)
                    {
                        if (card.Matches(c))
                            return pile;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// List.Contains compares with Card's Equals, not with the Matches test the other lookups
        /// use.
        /// </summary>
        public bool CardInDrawPile(Card c)
        {
            Pile drawPile = GetDrawPile();
            if (drawPile.cards.Contains(c))
                return true;
            return false;
        }

        public Pile GetDiscardPile()
        {
            return pileDictionary[Pile.Type.DeckDiscard][0];
        }

        public int GetDiscardPileCardsCount()
        {
            return pileDictionary[Pile.Type.DeckDiscard][0].cards.Count;
        }

        public Pile GetDrawPile()
        {
            return pileDictionary[Pile.Type.DeckDraw][0];
        }

        public int GetDrawPileCardsCount()
        {
            return pileDictionary[Pile.Type.DeckDraw][0].cards.Count;
        }

        public List<Pile> GetFoundations()
        {
            return pileDictionary[Pile.Type.Foundation];
        }

        /// <summary>
        /// Throws UnityException when no foundation has the suit, for example Spade when
        /// foundationPileCount is 3.
        /// </summary>
        public Pile GetFoundation(PlayingCard.Suit suit)
        {
            List<Pile> foundationPiles = pileDictionary[Pile.Type.Foundation];
            foreach (Pile.Foundation pile in foundationPiles)
            {
                if (pile.suit == suit)
                    return pile;
            }
            throw new UnityException("Could not find foundation for " + suit.ToString());
        }

        public List<Pile> GetTableauPiles()
        {
            return pileDictionary[Pile.Type.Tableau];
        }

        public bool HasFaceDownCards()
        {
            List<Pile> tableauPiles = GetTableauPiles();
            foreach (Pile pile in tableauPiles)
            {
                if (pile.GetCards(Card.Face.Down).Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        public int NumberOfFaceDownCards()
        {
            int count = 0;
            List<Pile> tableauPiles = GetTableauPiles();
            foreach (Pile pile in tableauPiles)
            {
                count = count + pile.GetCards(Card.Face.Down).Count;
            }
            return count;
        }

        /// <summary>
        /// Afterwards pile and card lookups throw NullReferenceException; on a state that never
        /// received cards, the cards.Clear() call itself throws.
        /// </summary>
        public void Clear()
        {
            pileDictionary.Clear();
            pileDictionary = null;
            cards.Clear();
            cards = null;
        }

        public int TableauCardCount(Card.Face face)
        {
            int count = 0;
            Card card;
            List<Pile> tableaus = pileDictionary[Pile.Type.Tableau];
            for (int i = 0; i < tableaus.Count; i++)
            {
                for (int j = 0; j < tableaus[i].cards.Count; j++)
                {
                    card = tableaus[i].cards[j];
                    // Invalid cards are skipped: a tableau with three face-down cards, one of them
                    // invalid, counts 2.
                    if (card.IsValid && card.face == face)
                        count++;
                }
            }
            return count;
        }

        public int TableauCardCount(Card.Face face, Card.Type cardType)
        {
            int count = 0;
            Card card;
            List<Pile> tableaus = pileDictionary[Pile.Type.Tableau];
            for (int i = 0; i < tableaus.Count; i++)
            {
                for (int j = 0; j < tableaus[i].cards.Count; j++)
                {
                    card = tableaus[i].cards[j];
                    if (card.IsValid && card.face == face && card.cardType == cardType)
                        count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Translates a pile from another BoardState, such as a clone, into this state's pile of
        /// the same type and suit or index. Null gives null, and Initial or any unlisted type
        /// throws.
        /// </summary>
        public Pile GetPile(Pile pileData)
        {
            if (pileData == null)
                return null;
            switch (pileData.type)
            {
                case Pile.Type.DeckDiscard:
                    return GetDiscardPile();
                case Pile.Type.DeckDraw:
                    return GetDrawPile();
                case Pile.Type.LightDeck:
                    Pile lightDeck = GetPile(Pile.Type.LightDeck);
                    return lightDeck;
                case Pile.Type.Foundation:
                    Pile.Foundation foundation = (Pile.Foundation)pileData;
                    return GetFoundation(foundation.suit);
                case Pile.Type.Tableau:
                    Pile.Tableau tableauData = (Pile.Tableau)pileData;
                    return GetTableauPiles()[tableauData.index];
                default:
                    throw new UnityException("Could not get board state for " + pileData.type);
            }
        }

        /// <summary>
        /// Scans the master list linearly with Card.Matches; two or more matches throw as
        /// duplicates, and zero matches throw as missing.
        /// </summary>
        public Card GetCard(Card c)
        {
            List<Card> cardsWithSameData = new List<Card>();
            foreach (Card card in this.cards)
            {
                if (card.Matches(c))
                {
                    cardsWithSameData.Add(card);
                }
            }
            if (cardsWithSameData.Count > 1)
            {
                throw new UnityException("Found multiple " + c.ToString() + " in board!");
            }
            else if (cardsWithSameData.Count == 1)
            {
                return cardsWithSameData[0];
            }
            throw new UnityException("Could not find " + c.ToString() + " in board!");
        }

        /// <summary>
        /// Maps each card through GetCard in order; null gives null, and one failed lookup throws
        /// away the whole result.
        /// </summary>
        public List<Card> GetCards(List<Card> cardsFromStorage)
        {
            if (cardsFromStorage == null)
                return null;
            List<Card> cardsToReturn = new List<Card>();
            foreach (Card cardToStore in cardsFromStorage)
            {
                cardsToReturn.Add(GetCard(cardToStore));
            }
            return cardsToReturn;
        }
    }
}
