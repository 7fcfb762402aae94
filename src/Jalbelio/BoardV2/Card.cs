/*
 * Base model for cards on a solitaire board: it holds face and interactable state, gives typed
 * views of the concrete card kind, and converts cards to and from a string dictionary. Saving
 * wraps a card in SerializedCard, whose constructor asks the source card to fill the dictionary.
 * Loading calls DecodeAfterSerialization, which picks the concrete type from the "type" entry,
 * builds a placeholder card and lets it read its fields back from that data.
 */
using System;
using UnityEngine;

namespace Jalbelio.BoardV2
{
    public abstract class Card : SolitaireBoardComponent
    {
        public enum Face { Up, Down }
        public enum Type { PlayingCard, LightCard }

        /// <summary>
        /// face, interactable and cardType are NonSerialized; face and interactable survive saving
        /// only through the dictionary in myData, which PrepareForSerialization writes.
        /// </summary>
        [NonSerialized]
        public Face face;
        [NonSerialized]
        public bool interactable;
        [NonSerialized]
        public Type cardType;

        [SerializeField]
        protected CardSerializableData myData;

        /// <summary>
        /// New cards start face down and interactable. The board reference may be null, as it is
        /// for placeholders built while decoding.
        /// </summary>
        public Card(SolitaireBoardModel board) : base(board)
        {
            face = Face.Down;
            interactable = true;
        }

        /// <summary>
        /// Matches only the exact runtime type PlayingCard; any other card, including a subclass,
        /// yields null.
        /// </summary>
        public PlayingCard AsPlayingCard
        {
            get
            {
                if (this.GetType() != typeof(PlayingCard)) { return null; }
                return ((PlayingCard)this);
            }
        }

        public LightCard AsLightCard
        {
            get
            {
                if (this.GetType() != typeof(LightCard)) { return null; }
                return ((LightCard)this);
            }
        }

        /// <summary>
        /// Unlike AsPlayingCard, this uses an "as" cast, so it is also true for subclasses of
        /// PlayingCard.
        /// </summary>
        public bool IsPlayingCard
        {
            get { return this as PlayingCard != null; }
        }

        /// <summary>
        /// Precondition: the card must be exactly a PlayingCard, because AsPlayingCard is
        /// dereferenced without a null check.
        /// </summary>
        public string ToStringAsPlayingCard()
        {
            return AsPlayingCard.value + " : " + AsPlayingCard.suit;
        }

        public abstract bool Matches(Card c);
        public abstract Card Clone();
        public abstract bool IsValid { get; }

        /// <summary>
        /// Replaces myData with a fresh dictionary on each call and stores face and interactable as
        /// their enum and bool text, for example "Up" and "True". Overrides can add their own
        /// entries after calling this.
        /// </summary>
        protected virtual void PrepareForSerialization()
        {
            myData = new CardSerializableData();
            myData.Add("face", face.ToString());
            myData.Add("interactable", interactable.ToString());
        }

        /// <summary>
        /// Inverse of PrepareForSerialization: expects "face" and "interactable" entries in myData
        /// and throws UnityException if either text fails to parse, leaving the field at Down or
        /// false as written by the failed parse.
        /// </summary>
        protected virtual void PrepareAfterSerialization()
        {
            if (!TryParseFace(myData["face"], out face))
            {
                throw new UnityException("Could not parse face " + myData["face"]);
            }

            if (!Boolean.TryParse(myData["interactable"], out interactable))
            {
                throw new UnityException("Could not parse interactable " + myData["interactable"]);
            }
        }

        /// <summary>
        /// Compares against the enum names exactly, so case matters: "Up" parses but "up" throws.
        /// </summary>
        public static Face ParseFace(string face)
        {
            if (face == Face.Up.ToString()) { return Face.Up; }
            else if (face == Face.Down.ToString()) { return Face.Down; }
            else { throw new UnityException("Unknown card face " + face + "!"); }
        }

        /// <summary>
        /// Non-throwing twin of ParseFace; on failure it still assigns Face.Down so the out
        /// parameter is always set.
        /// </summary>
        public static bool TryParseFace(string f, out Face face)
        {
            if (f == Face.Up.ToString()) { face = Face.Up; return true; }
            else if (f == Face.Down.ToString()) { face = Face.Down; return true; }
            else { face = Face.Down; return false; }
        }

        /// <summary>
        /// Concrete serializable string-to-string dictionary type so that Unity can store myData.
        /// </summary>
        [System.Serializable]
        protected class CardSerializableData : SerializableDictionary<string, string> { }

        /// <summary>
        /// Holds only another card's data: its board is null and its gameplay members throw, so it
        /// has to be decoded before use.
        /// </summary>
        [System.Serializable]
        public class SerializedCard : Card
        {
            /// <summary>
            /// A null source leaves myData unset. Otherwise the source regenerates its data and
            /// this wrapper shares that same dictionary reference.
            /// </summary>
            public SerializedCard(Card source) : base(null)
            {
                if (source != null)
                {
                    source.PrepareForSerialization();
                    this.myData = source.myData;
                }
            }

            public override Card Clone()
            {
                throw new UnityException("Do not call Clone on SerializedCard!");
            }

            public override bool Matches(Card c)
            {
                throw new UnityException("Do not call Matches on SerializedCard!");
            }

            public override bool IsValid
            {
                get
                {
                    throw new UnityException("Do not call IsValid on SerializedCard!");
                }
            }

            protected override void CustomRelease()
            {
            }

            /// <summary>
            /// Requires a "type" entry. The base PrepareForSerialization does not write one, so it
            /// must come from an override in the concrete card.
            /// </summary>
            public Card DecodeAfterSerialization()
            {
                Card card = null;

                if (this.myData.ContainsKey("type") == false)
                {
                    throw new UnityException("Missing type from SerializedCard!");
                }

                switch (this.myData["type"])
                {
                    case "playing_card":
                        // The suit, value and light-card number here are placeholders;
                        // PrepareAfterSerialization then restores the card's real fields from the
                        // stored data.
                        card = new PlayingCard(null, PlayingCard.Suit.Club, PlayingCard.Value.Ace);
                        break;
                    case "light_card":
                        card = new LightCard(null, 0);
                        break;
                    default:
                        // Any type string other than these two throws, so a new card kind needs
                        // its own case here.
                        throw new UnityException("Unknown card type " + this.myData["type"]);
                }

                // The data must be attached before PrepareAfterSerialization reads it; the virtual
                // call reaches the concrete type's override.
                card.myData = this.myData;
                card.PrepareAfterSerialization();
                return card;
            }
        }
    }
}
