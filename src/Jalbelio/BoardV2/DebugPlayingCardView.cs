/*
 * This playing card view shows face-down cards openly. IsDebugScene returns true as written, so
 * face-down cards get their face sprite, their value, an overlay and a text label. UpdateUI
 * refreshes the value sprite and colour, then leaves visibility to ForceUIFace. SetCardText fills
 * the label, but ForceUIFace clears it, so the text must be set again after every face refresh.
 */
using UnityEngine.UI;
using Jalbelio.Base;


namespace Jalbelio.BoardV2
{
    public class DebugPlayingCardView : PlayingCardView
    {
        public Image debugCardOverlay;
        public Text debugCardText;

        public override void UpdateUI()
        {
            Init();

            value.sprite = attributes.GetValueSprite(myCard.AsPlayingCard.value);
            value.SetNativeSize();
            value.color = attributes.GetCardColor(myCard.AsPlayingCard);

            ForceUIFace(myCard.face);
        }

        public override void ForceUIFace(Card.Face newFace)
        {
            //We show the overlay when debugging and the card is Face.Down
            debugCardOverlay.gameObject.SetActive(IsDebugScene() && newFace == Card.Face.Down);

            //We show the text when debugging and the card is Face.Down
            debugCardText.gameObject.SetActive(IsDebugScene() && newFace == Card.Face.Down);
            //We reset the text as it might have left over old info
            debugCardText.text = string.Empty;

            background.sprite = GetCardBackground(newFace);
            background.SetNativeSize();

            if (IsDebugScene())
            {
                //We reveal the card's NUMBER, regardless of the Card.Face
                value.gameObject.SetActive(true);
            }
            else
            {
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

        /// <summary>
        /// When the debug check passes, the face sprite is returned for both faces; the card back
        /// appears only for a face-down card outside debugging.
        /// </summary>
        private UnityEngine.Sprite GetCardBackground(Card.Face newFace)
        {
            UnityEngine.Sprite res = null;

            if (IsDebugScene())
            {
                //We reveal the card's value (e.g K, Q, J, 3), regardless of the Card.Face
                res = GetCardFace();
            }
            else
            {
                if (newFace == Card.Face.Down)
                {
                    res = attributes.cardBack;
                }
                else
                {
                    res = GetCardFace();
                }

            }
            return res;
        }

        /// <summary>
        /// Court cards read from the Jack, Queen or King arrays and all other values from the
        /// regular array. Each array is indexed by suit ordinal (Spade 0, Diamond 1, Heart 2, Club
        /// 3), so it needs four entries in that order.
        /// </summary>
        private UnityEngine.Sprite GetCardFace()
        {
            UnityEngine.Sprite res = null;

            switch (myCard.AsPlayingCard.value)
            {
                case PlayingCard.Value.Jack:
                    res = attributes.cardViewSuitJack[(int)myCard.AsPlayingCard.suit].cardSprite;
                    break;
                case PlayingCard.Value.Queen:
                    res = attributes.cardViewSuitQueen[(int)myCard.AsPlayingCard.suit].cardSprite;
                    break;
                case PlayingCard.Value.King:
                    res = attributes.cardViewSuitKing[(int)myCard.AsPlayingCard.suit].cardSprite;
                    break;
                default:
                    res = attributes.cardViewSuitRegular[(int)myCard.AsPlayingCard.suit].cardSprite;
                    break;
            }

            return res;
        }


        public void SetCardText(string text)
        {
            debugCardText.text = text;
        }

        /// <summary>
        /// This returns true unconditionally, so every check above takes its debug branch.
        /// </summary>
        private bool IsDebugScene()
        {
            return true;
        }
    }
}
