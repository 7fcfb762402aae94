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
            set
            {
                if (_value != value)
                {
                    var eve = new PropertyUpdate<CardValue>();
                    eve.oldValue = _value;
                    _value = value;
                    eve.newValue = _value;
                    eve.name = "value";
                    eve.sender = this;
                    myBus.Publish(eve);
                }
            }
        }

        public CardSuit Suit
        {
            get { return _suit; }
            set
            {
                if (_suit != value)
                {
                    var eve = new PropertyUpdate<CardSuit>();
                    eve.oldValue = _suit;
                    _suit = value;
                    eve.newValue = _suit;
                    eve.name = "suit";
                    eve.sender = this;
                    myBus.Publish(eve);
                }
            }
        }

        public bool IsInteractable
        {
            get { return _interactable; }
            set
            {
                if (_interactable != value)
                {
                    var eve = new PropertyUpdate<bool>();
                    eve.oldValue = _interactable;
                    _interactable = value;
                    eve.newValue = _interactable;
                    eve.name = "interactable";
                    eve.sender = this;
                    myBus.Publish(eve);
                }
            }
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

            var forView = new PropertyUpdateForView<CardFace>();
            forView.oldValue = old;
            forView.newValue = face;
            forView.name = "face";
            forView.sender = this;
            forView.withAnimation = withAnimation;
            myBus.Publish(forView);

            var eve = new PropertyUpdate<CardFace>();
            eve.oldValue = old;
            eve.newValue = face;
            eve.name = "face";
            eve.sender = this;
            myBus.Publish(eve);
        }

        public void SetHighlight(CardHighlight highlight)
        {
            if (_highlight != highlight)
            {
                var eve = new PropertyUpdate<CardHighlight>();
                eve.oldValue = _highlight;
                _highlight = highlight;
                eve.newValue = _highlight;
                eve.name = "highlight";
                eve.sender = this;
                myBus.Publish(eve);
            }
        }

        public bool IsHighlighted()
        {
            return _highlight == CardHighlight.HIGHLIGHTED;
        }

        public void SetStarsTrail(CardStarsTrail starsTrail)
        {
            if (_starsTrail != starsTrail)
            {
                var eve = new PropertyUpdate<CardStarsTrail>();
                eve.oldValue = _starsTrail;
                _starsTrail = starsTrail;
                eve.newValue = _starsTrail;
                eve.name = "stars_trail";
                eve.sender = this;
                myBus.Publish(eve);
            }
        }

        public bool HasStarsTrail()
        {
            return _starsTrail == CardStarsTrail.STARS_TRAIL_ENABLED;
        }

        public override string ToString()
        {
            return CardDebug.CardValueText[_value] + CardDebug.CardSuitText[_suit] + (IsFaceUp() ? "" : "(down)");
        }
    }
}
