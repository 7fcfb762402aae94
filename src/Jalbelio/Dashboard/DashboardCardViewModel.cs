/*
 * Dashboard variant of the card view that shows a single value sprite. It leaves out the flip
 * guard, the try blocks and the notInteractable overlay. Init finds its parts under a
 * CenterContainer child, or under the first child when that is absent. Redraws go through the base
 * dirty flag, which selection changes also set. Releasing resets the selectable graphic to Normal
 * before the base pool release.
 */
using AlraVex;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Dashboard
{
    public class DashboardCardViewModel : CardViewModel
    {
        protected Image topText;

        private void Start()
        {
            base.Start();
        }

        public override void Init()
        {
            if(ui_img != null && ui_highlight != null && topText != null)
            {
                return;
            }

            // The container field is not used here, and all parts are found under CenterContainer.
            // Without that child, the first child is assumed to hold them, and a card with no
            // children throws at GetChild(0).
            var centerContainer = this.transform.Find("CenterContainer");
            if(centerContainer == null)
            {
                centerContainer =
                    transform.transform.GetChild(0); // quick fix for when cards prior to reorganization without a `CenterContainer` are already saved in the `CardDeck.prefab`
            }

            var imageTrans = centerContainer.Find("Image");
            if(imageTrans == null)
            {
                throw new UnityException("CardViewModel malformed prefab, no Image child");
            }

            var highlightTrans = centerContainer.Find("Highlight");
            if(highlightTrans == null)
            {
                throw new UnityException("CardViewModel malformed prefab, no Highlight child");
            }

            var cardStarsTrans = centerContainer.Find("CardTrailStars");
            if(cardStarsTrans == null)
            {
                throw new UnityException("CardViewModel malformed prefab, no CardTrailStars child");
            }

            ui_img = imageTrans.gameObject.GetComponent<Image>();
            ui_highlight = highlightTrans.gameObject;
            ui_card_stars_trail = cardStarsTrans.gameObject;
            ui_canvas_group = gameObject.GetComponent<CanvasGroup>();
            topText = centerContainer.Find("TopText").GetComponent<Image>();
            // The per-value attributes type is required for the cast in UpdateUINow.
            attributes = GetComponent<IndividualSpritesCardViewAttributes>();
        }

        protected override void UpdateUINow()
        {
            if(ui_img == null || attributes == null)
            {
                Init();
            }

            if(card == null)
            {
                throw new UnityException("Cannot update UI because no model card");
            }

            // update name
            gameObject.name = card.ToString();

            // Unlike the other card views, the sprite is set even while a flip is running, so the
            // face can change before the card turns edge-on.
            ui_img.sprite = attributes.GetResourceSprite(card);

            if(card.IsFaceUp())
            {
                var sprite = ((IndividualSpritesCardViewAttributes)attributes).GetValueSprite(card.Value);
                topText.enabled = true;
                topText.sprite = sprite;
                topText.SetNativeSize();
            }
            else
            {
                topText.enabled = false;
            }

            var color = attributes.GetCardColor(card);
            if(topText.color != color)
            {
                topText.color = color;
            }

            ui_highlight.SetActive(card.IsHighlighted());
            ui_canvas_group.alpha = 1.0f;

            uiDirty = false;
        }

        private void OnSelect()
        {
            // A selection change only marks the view dirty; the next Update redraws it.
            UpdateUI();
        }

        private void OnDeselect()
        {
            UpdateUI();
        }

        /// <summary>
        /// Declared with new rather than override, so this reset runs only when called through a
        /// DashboardCardViewModel reference. A call through CardViewModel or IPoolRelease goes
        /// straight to the base release.
        /// </summary>
        public new void ReleaseObject()
        {
            GetComponent<SelectableStateGraphic>().DoTransition(SelectableStateGraphic.SelectionState.Normal);
            base.ReleaseObject();
        }
    }
}
