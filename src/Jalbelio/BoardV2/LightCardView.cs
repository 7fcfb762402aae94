/*
 * Displays a LightCard. The card back is a child image, and the face is a separate LightCardFace
 * prefab requested over the EventBus into a slot labelled with the card's id. The attach callback
 * stores the prefab's LightCardViewAttributes in cardFace, where UpdateUI, ForceUIFace and both
 * getters read it. ReleaseObject returns the view to a state with the face hidden and the back
 * shown, ready for reuse.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Events;
using Jalbelio.Tower.Basement;

namespace Jalbelio.BoardV2
{
    public class LightCardView : CardView
    {
        public Image cardBack;
        public Slot slot;

        private LightCardViewAttributes cardFace;

        public override void Init()
        {
            if (cardViewInput == null)
                cardViewInput = GetComponent<CardViewInput>();
        }

        /// <summary>
        /// The back is shown for face-down cards but is not hidden for face-up ones; ForceUIFace
        /// sets both images explicitly.
        /// </summary>
        public override void AttachCard(Card c)
        {
            myCard = c;
            gameObject.name = "LightCard_" + c.AsLightCard.id;
            if (myCard.face == Card.Face.Down)
            {
                cardBack.gameObject.SetActive(true);
            }
            Init();

            AttachCardFace();
        }

        private void AttachCardFace()
        {
            // The label contains the id, for example light_card_face_12, so each card's face goes
            // into its own slot.
            string slotLabel = "light_card_face_" + myCard.AsLightCard.id;
            slot.labels = new string[] { slotLabel };
            EventBus.Instance.Publish<SlotChannel.AttachPrefab>
            (
                new SlotChannel.AttachPrefab
                (
                    "Card",
                    "LightCardFace",
                    slotLabel,
                    (GameObject go) =>
                    {
                        cardFace = go.GetComponent<LightCardViewAttributes>();
                        if (cardFace != null)
                        {
                            cardFace.InitAtStart(this);
                        }
                    },
                    gameObject,
                    false
                )
            );
            UpdateUI();
        }

        public override void UpdateUI()
        {
            cardFace.UpdateCardFace();
        }

        /// <summary>
        /// The face content is refreshed first, then exactly one of back and face is shown.
        /// </summary>
        public override void ForceUIFace(Card.Face newFace)
        {

            cardFace.UpdateCardFace();
            if (newFace == Card.Face.Down)
            {
                cardBack.gameObject.SetActive(true);
                cardFace.gameObject.SetActive(false);
            }
            else
            {
                cardBack.gameObject.SetActive(false);
                cardFace.gameObject.SetActive(true);
            }
        }

        public GameObject GetCardFaceGO()
        {
            return cardFace.gameObject;
        }

        public LightCardViewAttributes GetCardFace()
        {
            return cardFace;
        }

        /// <summary>
        /// Besides hiding the face, this clears its texts and its animated object, so a reused view
        /// shows nothing left over.
        /// </summary>
        public override void ReleaseObject()
        {
            base.ReleaseObject();
            if (cardFace != null)
            {
                cardFace.ResetCardFace();
                cardFace.gameObject.SetActive(false);
            }
            if (cardBack != null)
            {
                cardBack.gameObject.SetActive(true);
            }
            if (animationContainer != null)
            {
                animationContainer.gameObject.SetActive(true);
            }
        }
    }
}
