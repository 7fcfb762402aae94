using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.PrivateChannel;

namespace AlraVex
{
    /// <summary>
    /// Model of one card of the legacy board. Every change of value, face, highlight, stars trail
    /// or interactable state is published on myBus with the card as sender. Cards are compared by
    /// reference (they are dictionary keys of the board).
    /// </summary>
    [System.Serializable]
    public class Card : BelriLin, ICard
    {
        public IEventBus myBus = EventBus.BusFactory();

        /// <summary>
        /// Set while the card's view is being animated between piles.
        /// </summary>
        [System.NonSerialized]
        public bool hasViewInTransit;
        /// <summary>
        /// Set on the card that the magic power-up is moving, so pile layouts leave it alone.
        /// </summary>
        [System.NonSerialized]
        public bool ignoreArrangeCardForMagicCard;
        [System.NonSerialized]
        public bool sendWrongMoveEvent = true;

        private CardValue _value;
        private CardSuit _suit;
        private CardFace _face = CardFace.FACEDOWN;
        private bool _interactable;
        private CardHighlight _highlight = CardHighlight.NOT_HIGHLIGHTED;
        private CardStarsTrail _starsTrail = CardStarsTrail.STARS_TRAIL_DISABLED;

        public Card()
        {
        }

        public Card(CardSuit suit, CardValue value)
        {
            _suit = suit;
            _value = value;
        }

        public CardValue Value
        {
            get { return _value; }
            set { Change(ref _value, value, "value"); }
        }

        public CardSuit Suit
        {
            get { return _suit; }
            set { Change(ref _suit, value, "suit"); }
        }

        public bool IsInteractable
        {
            get { return _interactable; }
            set { Change(ref _interactable, value, "interactable"); }
        }

        public bool IsFaceUp()
        {
            return _face == CardFace.FACEUP;
        }

        public bool IsFaceDown()
        {
            return _face == CardFace.FACEDOWN;
        }

        public void TurnFaceUp(bool withAnimation = false)
        {
            SetFace(CardFace.FACEUP, withAnimation);
        }

        public void TurnFaceDown()
        {
            SetFace(CardFace.FACEDOWN, false);
        }

        /// <summary>
        /// The board and the card view listen to PropertyUpdateForView (they may animate the flip),
        /// the pile views to PropertyUpdate; the bus dispatches on the exact type, so both go out.
        /// </summary>
        private void SetFace(CardFace face, bool withAnimation)
        {
            if (_face == face)
                return;
            CardFace old = _face;
            _face = face;

            Publish(new PropertyUpdateForView<CardFace> { withAnimation = withAnimation }, old, face, "face");
            Publish(new PropertyUpdate<CardFace>(), old, face, "face");
        }

        public void SetHighlight(CardHighlight highlight)
        {
            Change(ref _highlight, highlight, "highlight");
        }

        public bool IsHighlighted()
        {
            return _highlight == CardHighlight.HIGHLIGHTED;
        }

        public void SetStarsTrail(CardStarsTrail starsTrail)
        {
            Change(ref _starsTrail, starsTrail, "stars_trail");
        }

        public bool HasStarsTrail()
        {
            return _starsTrail == CardStarsTrail.STARS_TRAIL_ENABLED;
        }

        /// <summary>
        /// Sets the field and publishes the change on myBus; setting the same value publishes
        /// nothing.
        /// </summary>
        private void Change<T>(ref T field, T value, string name)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            T old = field;
            field = value;
            Publish(new PropertyUpdate<T>(), old, value, name);
        }

        /// <summary>
        /// Publishes under the event's own type (the bus dispatches on the exact type).
        /// </summary>
        private void Publish<TEvent, T>(TEvent eve, T oldValue, T newValue, string name) where TEvent : PropertyUpdate<T>
        {
            eve.oldValue = oldValue;
            eve.newValue = newValue;
            eve.name = name;
            eve.sender = this;
            myBus.Publish(eve);
        }

        public override string ToString()
        {
            return CardDebug.CardValueText[_value] + CardDebug.CardSuitText[_suit] + (IsFaceUp() ? "" : "(down)");
        }
    }
}
