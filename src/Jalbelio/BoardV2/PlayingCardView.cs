/*
 * Draws a playing card with two images, a background sprite and a value sprite, both taken from a
 * CardViewAttributes on the same object. Init fetches components only while they are missing, and
 * UpdateUI calls it, so the view works even if Init was never called. UpdateUI follows the card's
 * stored face, while ForceUIFace shows a chosen face without changing the card.
 */
using UnityEngine.UI;
using Jalbelio.Base;

namespace Jalbelio.BoardV2
{
    public class PlayingCardView : CardView
    {
        public Image background;
        public Image value;

        /// <summary>
        /// Filled in by Init from the same GameObject.
        /// </summary>
        protected CardViewAttributes attributes;

        public override void Init()
        {
            if (cardViewInput == null)
                cardViewInput = GetComponent<CardViewInput>();

            if (attributes == null)
                attributes = GetComponent<CardViewAttributes>();
        }

        public override void AttachCard(Card c)
        {
            myCard = c;

            // The object is named after the card, for example "SpadeAce".
            gameObject.name = myCard.ToString();

            UpdateUI();
        }

        public override void UpdateUI()
        {
            Init();

            background.sprite = attributes.GetBackgroundSprite(myCard);
            background.SetNativeSize();

            value.sprite = attributes.GetValueSprite(myCard.AsPlayingCard.value);
            value.SetNativeSize();
            value.color = attributes.GetCardColor(myCard.AsPlayingCard);

            if (myCard.face == Card.Face.Down)
            {
                value.gameObject.SetActive(false);
            }
            else
            {
                value.gameObject.SetActive(true);
            }

        }

        //This changes trhe Face of the Card, without changing the Card itself.
        // Typically: When the deck discard is empty and has to be mixed again into the deck draw, the cards change their Faces before they are moved
        // Used for undo too.
        public override void ForceUIFace(Card.Face newFace)
        {

            UnityEngine.Sprite sprite = null;

            if (newFace == Card.Face.Down)
            {
                sprite = attributes.cardBack;
            }
            else
            {
                // Court cards use the Jack, Queen or King arrays and other values the regular
                // array. Each is indexed by suit ordinal, so it needs entries for all four suits
                // in enum order.
                switch (myCard.AsPlayingCard.value)
                {
                    case PlayingCard.Value.Jack:
                        sprite = attributes.cardViewSuitJack[(int)myCard.AsPlayingCard.suit].cardSprite;
                        break;
                    case PlayingCard.Value.Queen:
                        sprite = attributes.cardViewSuitQueen[(int)myCard.AsPlayingCard.suit].cardSprite;
                        break;
                    case PlayingCard.Value.King:
                        sprite = attributes.cardViewSuitKing[(int)myCard.AsPlayingCard.suit].cardSprite;
                        break;
                    default:
                        sprite = attributes.cardViewSuitRegular[(int)myCard.AsPlayingCard.suit].cardSprite;
                        break;
                }
            }

            background.sprite = sprite;
            background.SetNativeSize();

            // The value sprite follows the forced face, not the card's stored face.
            if (newFace == Card.Face.Down)
            {
                value.gameObject.SetActive(false);
            }
            else
            {
                value.gameObject.SetActive(true);
            }

        }
    }
}
