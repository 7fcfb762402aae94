/*
 * A standard playing card made of a suit and a value. Matches compares suit and value, so any two
 * copies of the same card match. Suit and value are not serialized directly; they are written to
 * myData as enum names and parsed back after loading, where an unknown name throws. The static
 * parse helpers do the same lookup and either throw or return false with Spade or Ace.
 */
using System;


namespace Jalbelio.BoardV2
{
    [Serializable]
    public class PlayingCard : Card
    {
        public enum Suit { Spade, Diamond, Heart, Club, }
        static public readonly System.Array Suits = System.Enum.GetValues(typeof(Suit));

        /// <summary>
        /// Declared from Ace to King, so the ordinals run from 0 to 12.
        /// </summary>
        public enum Value { Ace, Two, Three, Four, Five, Six, Seven, Eight, Nine, Ten, Jack, Queen, King }
        static public readonly System.Array Values = System.Enum.GetValues(typeof(Value));

        [NonSerialized]
        public Suit suit;
        [NonSerialized]
        public Value value;

        public PlayingCard(SolitaireBoardModel board, Suit suit, Value value) : base(board)
        {
            this.suit = suit;
            this.value = value;
            cardType = Type.PlayingCard;
        }

        /// <summary>
        /// Suit, value, face and interactable are copied onto a new card for the same board.
        /// </summary>
        public override Card Clone()
        {
            PlayingCard c = new PlayingCard(myBoard, suit, value);
            c.face = face;
            c.interactable = interactable;
            return c;
        }

        public override bool Matches(Card c)
        {
            if (c == null || c.AsPlayingCard == null)
                return false;
            return (AsPlayingCard.suit == c.AsPlayingCard.suit && AsPlayingCard.value == c.AsPlayingCard.value);
        }

        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The suit name comes first, then the value name, with no separator: a heart queen gives
        /// "HeartQueen".
        /// </summary>
        public override string ToString()
        {
            return suit.ToString() + value.ToString();
        }

        protected override void CustomRelease()
        {
        }

        /// <summary>
        /// Lookup uses the exact, case-sensitive enum name, so "Heart" parses but "heart" throws.
        /// </summary>
        public static Suit ParseSuit(string suit)
        {
            foreach (Suit s in Suits)
            {
                if (s.ToString() == suit)
                {
                    return s;
                }
            }
            throw new UnityEngine.UnityException("Could not parse Suit " + suit + "!");
        }

        public static bool TryParseSuit(string stringToParse, out Suit suit)
        {
            foreach (Suit s in Suits)
            {
                if (s.ToString() == stringToParse)
                {
                    suit = s;
                    return true;
                }
            }
            suit = Suit.Spade;
            return false;
        }

        public static Value ParseValue(string value)
        {
            foreach (Value v in Values)
            {
                if (v.ToString() == value)
                {
                    return v;
                }
            }
            throw new UnityEngine.UnityException("Could not parse Value " + value + "!");
        }

        public static bool TryParseValue(string stringToParse, out Value value)
        {
            foreach (Value v in Values)
            {
                if (v.ToString() == stringToParse)
                {
                    value = v;
                    return true;
                }
            }
            value = PlayingCard.Value.Ace;
            return false;
        }

        /// <summary>
        /// Stores the card as type playing_card together with its suit and value names, for example
        /// "Club" and "Ten".
        /// </summary>
        protected override void PrepareForSerialization()
        {
            base.PrepareForSerialization();

            myData.Add("type", "playing_card");
            myData.Add("suit", suit.ToString());
            myData.Add("value", value.ToString());
        }

        /// <summary>
        /// Base data is restored first. Suit and value are then parsed from their names, and an
        /// unknown name stops loading with an exception.
        /// </summary>
        protected override void PrepareAfterSerialization()
        {
            base.PrepareAfterSerialization();

            if (!TryParseSuit(myData["suit"], out suit))
                throw new UnityEngine.UnityException("Could not parse Suit " + myData["suit"] + "!");

            if (!TryParseValue(myData["value"], out value))
                throw new UnityEngine.UnityException("Could not parse Value " + myData["value"] + "!");
        }
    }
}
