namespace AlraVex
{
    /// <summary>
    /// The card that a pile is waiting for, shown as a hint on that pile. fromFoundation is set
    /// when the hint is the next card of a foundation rather than the next card of a tableau pile.
    /// </summary>
    public class CardHint : ICard
    {
        public CardValue Value { get; set; }
        public CardSuit Suit { get; set; }
        public bool fromFoundation;

        public CardHint(CardSuit suit, CardValue value)
        {
            Suit = suit;
            Value = value;
        }

        public override string ToString()
        {
            return CardDebug.CardValueText[Value] + CardDebug.CardSuitText[Suit] + (fromFoundation ? " (foundation)" : "");
        }
    }
}
