/*
 * Models the piles of cards on a board. The abstract Pile keeps an ordered list of Card objects,
 * answers queries that count or filter cards by face, validity and card type, and adds or removes
 * cards by reference or by index. Each nested subclass sets its Type and creates an empty list in
 * its constructor, and Foundation and Tableau also hold a suit or an index. Saving goes through a
 * string-to-string dictionary: PrepareForSerialization writes the type as its integer and then any
 * subclass keys. SerializedPile copies that dictionary from a source pile, and
 * DecodeAfterSerialization reads the type, builds the matching subclass and lets it restore its
 * own fields.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using UnityEngine;

namespace Jalbelio.BoardV2 {
    public abstract class Pile {

        /// <summary>
        /// Says which kind of pile this is. The subclass constructors set it, and it is the value
        /// written under the "type" key, since the field itself is not serialized.
        /// </summary>
        [NonSerialized]
        public Type type;

        /// <summary>
        /// Index 0 is the start of the pile and the last element is what GetLastCard returns. The
        /// base constructor leaves this null: Count and the counting properties treat null as
        /// empty, but the other methods need the list to exist, as every subclass constructor
        /// provides.
        /// </summary>
        [NonSerialized]
        public List<Card> cards;

        /// <summary>
        /// Holds the pile's saved state as string keys and values. PrepareForSerialization fills it
        /// and PrepareAfterSerialization reads it back into the non-serialized fields.
        /// </summary>
        [SerializeField]
        protected PileSerializableData myData;

        /// <summary>
        /// Both flags start true on a new pile; nothing in this class reads or changes them.
        /// </summary>
        [NonSerialized]
        public bool localCardPositionsAreDirty = true;
        [NonSerialized]
        public bool heightIsDirty = true;

        /// <summary>
        /// All values of the Type enum, computed once when the class is first used.
        /// </summary>
        public static readonly Array Types = Enum.GetValues(typeof(Type));

        #region Constructors

        protected Pile() { }

        #endregion

        #region Public methods

        public int Count {
            get { return cards == null ? 0 : cards.Count; }
        }

        public int ValidCount {
            get {
                // Counts only cards whose IsValid is true, so three cards with one invalid give 2.
                if (cards == null) { return 0; }
                int result = 0;
                for (int i = 0; i < cards.Count; i++) {
                    if (cards[i].IsValid) { result++; }
                }
                return result;
            }
        }

        public int FaceDownCount {
            get {
                if (cards == null) { return 0; }
                int result = 0;
                for (int i = 0; i < cards.Count; i++) {
                    if (cards[i].face == Card.Face.Down) {
                        result++;
                    }
                }
                return result;
            }
        }

        public int ValidFaceDownCount {
            get {
                if (cards == null) { return 0; }
                int result = 0;
                for (int i = 0; i < cards.Count; i++) {
                    // A card counts only if it passes both filters: a valid card lying face up is
                    // skipped, and so is an invalid card lying face down.
                    if (cards[i].IsValid && cards[i].face == Card.Face.Down) {
                        result++;
                    }
                }
                return result;
            }
        }

        public bool HasCard(Card c) {
            return GetCardIndex(c) != -1;
        }

        /// <summary>
        /// Scans from index 0 with Card.Matches rather than reference equality and returns the
        /// first matching position. If nothing matches it logs at info level and returns -1, which
        /// HasCard relies on.
        /// </summary>
        public int GetCardIndex(Card c) {
            for (int i = 0; i < cards.Count; i++) {
                if (cards[i].Matches(c)) {
                    return i;
                }
            }
            
            // A null argument only changes the message text; the loop above still passed it to
            // Matches.
            Logger.Info("Could not find " + (c == null ? "null" : c.ToString()) + " in " + ToString());
            return -1;
        }

        public Card GetCard(Card c) {
            foreach (Card tempCard in cards) {
                if (tempCard.Matches(c)) {
                    return tempCard;
                }
            }
            
            Logger.Info("Could not find " + (c == null ? "null" : c.ToString()) + " in " + ToString());
            return null;
        }

        public Card GetLastCard() {
            // Returns null when the list is empty instead of indexing past its start.
            if (Count == 0) { return null; }
            return cards[cards.Count - 1];
        }

        public Card GetFirstCard(Card.Face cardFace) {
            // Returns the first card from index 0 that has the given face, or null if none does.
            for (int i = 0; i < cards.Count; i++) {
                if (cards[i].face == cardFace) { return cards[i]; }
            }
            return null;
        }

        public Card GetCardAbove(Card c) {
            // "Above" means the previous index. A result below 1 covers both not found (-1) and
            // the first card (0), and both return null. At index 3 it returns cards[2].
            int cardIndex = GetCardIndex(c);
            if (cardIndex < 1) { return null; }
            return cards[cardIndex - 1];
        }

        public Card GetCardBelow(Card c) {
            // "Below" means the next index. With 5 cards and c at index 4, the test 4 > 3 holds
            // and it returns null.
            int cardIndex = GetCardIndex(c);
            if (cardIndex > cards.Count - 2) { return null; }
            return cards[cardIndex + 1];
        }

        public void RemoveCard(Card cardToRemove) {
            // Unlike the lookups, removal uses List.Remove, which removes the first entry equal to
            // the argument. A miss is logged as an error rather than thrown.
            bool result = cards.Remove(cardToRemove);
            if (!result) {
                Logger.Error("Could not remove " + cardToRemove.ToString() + " from " + ToString());
            }
        }

        public void RemoveCards(List<Card> cardsToRemove) {
            // Each card is removed on its own, so cards that are missing are logged and the rest
            // are still removed.
            foreach (Card card in cardsToRemove) {
                bool result = cards.Remove(card);
                if (!result) {
                    Logger.Error("Could not remove " + card.ToString() + " from " + ToString());
                }
            }
        }

        public void RemoveCardAtIndex(int index) {
            // The index-based methods pass straight to List, which throws
            // ArgumentOutOfRangeException for a bad index or count.
            cards.RemoveAt(index);
        }

        public void RemoveCardsAtIndex(int index, int count) {
            cards.RemoveRange(index, count);
        }

        public void AddCard(Card cardToAdd) {
            cards.Add(cardToAdd);
        }

        public void AddCards(List<Card> cardsToAdd) {
            cards.AddRange(cardsToAdd);
        }

        public void AddCardAtIndex(Card card, int index) {
            // An index of 0 puts the card at the start of the pile, and an index equal to Count
            // appends it.
            cards.Insert(index, card);
        }

        public void AddCardsAtIndex(List<Card> cardsToAdd, int index) {
            cards.InsertRange(index, cardsToAdd);
        }

        public List<Card> GetCardsBelow(Card c, bool inclusive = true) {
            // Returns a new list holding c and every card after it. With 5 cards and c at index 2,
            // the inclusive case is GetRange(2, 3) and the exclusive case is GetRange(3, 2).
            int cardIndex = GetCardIndex(c);
            if (inclusive) {
                return cards.GetRange(cardIndex, Count - cardIndex);
            } else {
                if (cardIndex == Count - 1) { // There are no cards below this one
                    return null;
                } else {
                    return cards.GetRange(cardIndex + 1, Count - cardIndex - 1);
                }
            }
        }

        public List<Card> GetBlockedCards() {
            List<Card> result = new List<Card>();
            // Collects the face-down cards in pile order, the same result as
            // GetCards(Card.Face.Down).
            foreach (Card card in cards) {
                if (card.face == Card.Face.Down) {
                    result.Add(card);
                }
            }
            return result;
        }

        public List<Card> GetCards(Card.Face face) {
            List<Card> result = new List<Card>();
            foreach (Card card in cards) {
                if (card.face == face) {
                    result.Add(card);
                }
            }
            return result;
        }

        public List<Card> GetCards(Card.Face face, Card.Type cardType) {
            List<Card> result = new List<Card>();
            foreach (Card card in cards) {
                // A card is kept only if both its face and its card type match.
                if (card.face == face && card.cardType == cardType) {
                    result.Add(card);
                }
            }
            return result;
        }

        public List<Card> GetCards(Card.Type cardType) {
            List<Card> result = new List<Card>();
            foreach (Card card in cards) {
                if (card.cardType == cardType) {
                    result.Add(card);
                }
            }
            return result;
        }

        public void LogCards() {
            // Builds the same text as GetLogCards: "Pile " and the type name, then each card's
            // text followed by a space. It logs that text instead of returning it.
            string result = "Pile " + type.ToString();
            foreach (Card card in cards) {
                result += card.ToString() + " ";
            }
            Logger.Info(result);
        }
        
        public string GetLogCards() {
            string result = "Pile " + type.ToString();
            foreach (Card card in cards) {
                result += card.ToString() + " ";
            }
            return result;
        }
        
        #endregion

        #region Serialization

        protected virtual void PrepareForSerialization() {
            // A fresh dictionary is created on every call, so keys from an earlier call do not
            // remain. Subclass overrides call this first, so "type" is present before they add
            // their own keys.
            myData = new PileSerializableData();
            myData.Add("type", ((int)type).ToString());
        }

        protected virtual void PrepareAfterSerialization() {
            // Leaves type unchanged when the key is absent. int.Parse throws if the stored text is
            // not a number.
            if (myData.ContainsKey("type")) {
                type = (Type) int.Parse(myData["type"]);
            }
        }

        #endregion

        #region Nested classes

        [Serializable]
        public class PileSerializableData : SerializableDictionary<string, string> { }

        [Serializable]
        public class InitialPile : Pile {
            
            #region Constructors
            
            /// <summary>
            /// Sets Type.Initial and an empty list.
            /// </summary>
            public InitialPile() {
                type = Type.Initial;
                cards = new List<Card>();
            }
            
            #endregion
            
            #region Public methods
            
            public override string ToString() {
                return "InitialPile";
            }
            
            #endregion
        }

        [Serializable]
        public class Foundation : Pile {
            [NonSerialized]
            public PlayingCard.Suit suit;

            #region Constructors

            /// <summary>
            /// The suit is kept as a field and written under its own "suit" key when saving.
            /// </summary>
            public Foundation(PlayingCard.Suit suit) {
                type = Type.Foundation;
                this.suit = suit;
                cards = new List<Card>();
            }

            #endregion

            #region Public methods

            public override string ToString() {
                return "Foundation " + suit.ToString();
            }

            protected override void PrepareForSerialization() {
                base.PrepareForSerialization();
                // Stores the suit as its integer enum value after the base type key.
                myData.Add("suit", ((int)suit).ToString());
            }

            protected override void PrepareAfterSerialization() {
                base.PrepareAfterSerialization();
                // Reads "suit" without checking for the key, so data written without it cannot be
                // decoded into a Foundation.
                suit = (PlayingCard.Suit) int.Parse(myData["suit"]);
            }

            #endregion
        }

        [Serializable]
        public class Tableau : Pile {
            [NonSerialized]
            public int index;

            #region Constructors

            /// <summary>
            /// The index names this tableau column in ToString and is saved under "index".
            /// </summary>
            public Tableau(int index) {
                type = Type.Tableau;
                this.index = index;
                cards = new List<Card>();
            }

            #endregion

            #region Public methods

            public override string ToString() {
                return "Tableau " + index.ToString();
            }

            protected override void PrepareForSerialization() {
                base.PrepareForSerialization();
                myData.Add("index", index.ToString());
            }
            
            protected override void PrepareAfterSerialization() {
                base.PrepareAfterSerialization();
                // Like the suit, "index" is read unconditionally and must be present.
                index = int.Parse(myData["index"]);
            }

            #endregion
        }

        [Serializable]
        public class DeckDiscard : Pile {
            
            #region Constructors
            
            /// <summary>
            /// The deck piles and InitialPile differ only in their Type and ToString, so saving
            /// them stores just "type".
            /// </summary>
            public DeckDiscard() {
                type = Type.DeckDiscard;
                cards = new List<Card>();
            }
            
            #endregion

            #region Public methods

            public override string ToString() {
                return "DeckDiscard";
            }
            
            #endregion
        }

        [Serializable]
        public class DeckDraw : Pile {
            
            #region Constructors
            
            public DeckDraw() {
                type = Type.DeckDraw;
                cards = new List<Card>();
            }
            
            #endregion
            
            #region Public methods
            
            public override string ToString() {
                return "DeckDraw";
            }
            
            #endregion
        }

        [Serializable]
        public class LightDeck : Pile {
            
            #region Constructors
            
            public LightDeck() {
                type = Type.LightDeck;
                cards = new List<Card>();
            }
            
            #endregion
            
            #region Public methods
            
            public override string ToString() {
                return "LightDeck";
            }
            
            #endregion
        }

        [Serializable]
        public class SerializedPile : Pile {
            #region Constructors
            
            public SerializedPile(Pile source) {
                // With a null source, myData stays null. Otherwise the source refreshes its own
                // dictionary and the wrapper takes that same instance.
                if (source != null) {
                    source.PrepareForSerialization();
                    myData = source.myData;
                }
            }

            #endregion

            public Pile DecodeAfterSerialization() {
                // Without a "type" key there is nothing to decode, so it returns null.
                if (!myData.ContainsKey("type")) { return null; }
                type = (Type) int.Parse(myData["type"]);

                Pile decodedPile = null;

                switch (type) {
                case Type.Initial:
                    decodedPile = new InitialPile();
                    break;
                case Type.Foundation:
                    // The subclass constructors need a value, so placeholders are passed;
                    // PrepareAfterSerialization replaces them from "suit" or "index".
                    decodedPile = new Foundation(PlayingCard.Suit.Club); // Suit will be overwritten anyway
                    break;
                case Type.Tableau:
                    decodedPile = new Tableau(-1); // Order will be overwritten anyway
                    break;
                case Type.DeckDiscard:
                    decodedPile = new DeckDiscard();
                    break;
                case Type.DeckDraw:
                    decodedPile = new DeckDraw();
                    break;
                case Type.LightDeck:
                    decodedPile = new LightDeck();
                    break;
                }

                // The new pile gets the same dictionary instance, and its override of
                // PrepareAfterSerialization reads the base type and then its own keys.
                decodedPile.myData = myData;
                decodedPile.PrepareAfterSerialization();

                return decodedPile;
            }
        }

        #endregion

        #region Enums

        /// <summary>
        /// The stored "type" is this enum's integer value, so Tableau is 0, Foundation 1 and
        /// DeckReserve 7. Reordering the members would change what saved data decodes to.
        /// </summary>
        public enum Type {
            Tableau,
            Foundation,
            DeckDiscard,
            DeckDraw,
            Initial,
            LightDeck,
            Temp,
            DeckReserve,
        }

        #endregion
    }
}
