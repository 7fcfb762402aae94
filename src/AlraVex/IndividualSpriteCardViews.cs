/*
 * Gives cards a separate value sprite for each CardValue in place of a text label. The attributes
 * class maps values to sprites and falls back to cardBack. The view model finds TopText and
 * BottomText image children in Init, and UpdateUINow fills both with that sprite when the card is
 * face up. Redraws follow the same dirty flag and flip guard as the base view model. The view
 * casts its attributes to the per-value type, so that component must be on the card.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Base;
using static Jalbelio.Events.PrivateChannel;
using DG.Tweening;
using AlraVex;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace AlraVex
{
    /// <summary>
    /// Extends the default card resource management allowing each card value to have a specific sprite
    /// </summary>
    public class IndividualSpritesCardViewAttributes : CardViewAttributes
    {
        [Serializable]
        public class CardViewValue
        {
            public CardValue cardValue;
            public Sprite cardValueSprite;
        }

        /// <summary>
        /// Searched in order, so if two entries share a value, the first one wins.
        /// </summary>
        public CardViewValue[] cardViewValues;

        public Sprite GetValueSprite(CardValue cardValue)
        {
            // An unset or empty table and a value with no entry both return cardBack, so a missing
            // mapping shows the back image instead of failing.
            if(cardViewValues == null || cardViewValues.Length == 0)
            {
                return cardBack; // fallback
            }

            for(int index = 0; index < cardViewValues.Length; index++)
            {
                if(cardViewValues[index].cardValue == cardValue)
                {
                    return cardViewValues[index].cardValueSprite;
                }
            }

            // fallback
            return cardBack;
        }

        /// <summary>
        /// facilitates upgrde of attributes which have new fields
        /// </summary>
        public override void CopyValuesFrom(CardViewAttributes fromObj)
        {
            // A null source leaves every field unchanged.
            if(fromObj == null)
            {
                return;
            }
            // Only the shared base fields are copied; cardViewValues is left as it is.
            // Array.CopyTo writes into the existing arrays, so each destination array must be at
            // least as long as its source or the call throws.
            cardBack = fromObj.cardBack;
            fromObj.cardViewSuitRegular.CopyTo(cardViewSuitRegular, 0);
            fromObj.cardViewSuitJack.CopyTo(cardViewSuitJack, 0);
            fromObj.cardViewSuitQueen.CopyTo(cardViewSuitQueen, 0);
            fromObj.cardViewSuitKing.CopyTo(cardViewSuitKing, 0);
            redColor = fromObj.redColor;
            blackColor = fromObj.blackColor;
        }
    }

    /// <summary>
    /// Mediator responsible for controling the UI components representing a Card
    /// </summary>
    [ExecuteInEditMode]
    public class IndividualSpritesCardViewModel : CardViewModel
    {
        /// <summary>
        /// Images that show the value sprite in two corners. They take the place of the base
        /// class's ui_txt, which this class never sets.
        /// </summary>
        protected Image topText;
        protected Image bottomText;

        public IndividualSpritesCardViewModel() : base()
        {
        }

        public override void Init()
        {
            // The check covers topText and bottomText instead of ui_txt. This matters because
            // ui_txt stays null here and would otherwise make Init rerun on every call.
            if(ui_img != null && ui_highlight != null && topText != null && bottomText != null)
            {
                return;
            }

            if(container == null)
            {
                container = gameObject;
            }

            var imageTrans = container.transform.Find("Image");
            if(imageTrans == null)
            {
                throw new UnityException("CardViewModel malformed prefab, no Image child");
            }
            var highlightTrans = container.transform.Find("Highlight");
            if(highlightTrans == null)
            {
                throw new UnityException("CardViewModel malformed prefab, no Highlight child");
            }

            var cardStarsTrans = container.transform.Find("CardTrailStars");
            if(cardStarsTrans == null)
            {
                throw new UnityException("CardViewModel malformed prefab, no CardTrailStars child");
            }
            ui_img = imageTrans.gameObject.GetComponent<Image>();
            ui_highlight = highlightTrans.gameObject;
            ui_card_stars_trail = cardStarsTrans.gameObject;
            ui_canvas_group = gameObject.GetComponent<CanvasGroup>();
            topText = container.transform.Find("TopText").GetComponent<Image>();
            bottomText = container.transform.Find("BottomText").GetComponent<Image>();
            // Fetched as the per-value subtype so the cast in UpdateUINow succeeds.
            attributes = GetComponent<IndividualSpritesCardViewAttributes>();
        }

        protected override void UpdateUINow()
        {
            // Init also reruns when attributes is null, not only when the children are missing.
            if(ui_img == null || attributes == null)
            {
                Init();
            }

            if(card == null)
            {
                // Cleared before throwing so a view with no card does not throw again on every
                // Update.
                uiDirty = false;
                throw new UnityException("Cannot update UI because no model card");
            }

            // update name
            gameObject.name = card.ToString();

            // update UI
            // if anim , then override sprites
            try
            {
                if(!flipAnimationInprogress)
                {
                    ui_img.sprite = attributes.GetResourceSprite(card);

                    if(card.IsFaceUp())
                    {
                        var sprite = ((IndividualSpritesCardViewAttributes)attributes).GetValueSprite(card.Value);
                        topText.enabled = true;
                        topText.sprite = sprite;
                        // SetNativeSize resizes each image to its sprite's pixel size, so value
                        // sprites of different sizes keep their proportions.
                        topText.SetNativeSize();
                        bottomText.enabled = true;
                        bottomText.sprite = sprite;
                        bottomText.SetNativeSize();
                    }
                    else
                    {
                        topText.enabled = false;
                        bottomText.enabled = false;
                    }
                }
                else
                {
                    this.Log("Ignoring updateUI for " + card.ToString());
                }
            }
            catch(Exception exception)
            {
                Debug.LogException(exception);
            }

            // The colour update sits outside the flip guard, so both corner images are recoloured
            // even mid-flip. Each image is assigned only when its colour differs.
            var color = attributes.GetCardColor(card);
            if(topText.color != color)
            {
                topText.color = color;
            }

            if(bottomText.color != color)
            {
                bottomText.color = color;
            }
            // update "In game" anims (eg highlight, and interactive)
            try
            {
                ui_highlight.SetActive(card.IsHighlighted());
                ui_canvas_group.alpha = 1.0f;
                if(notInteractable == null)
                {
                    Debug.LogWarning("Card prefab does not have notInteractable GO");
                }
                else
                {
                    // Same overlay rule as the base view: face up, not interactable, and a parent
                    // pile of type Pile.
                    bool isScalling = GetCardPileParentView() != null && GetCardPileParentView().GetModel().pileType == CardPileType.Pile;
                    notInteractable.SetActive(card.IsFaceUp() && !card.IsInteractable && isScalling);
                }
            }
            catch(Exception exception)
            {
                Debug.LogException(exception);
            }

            uiDirty = false;
        }
    }
}
