/*
 * Keeps a card's on-screen parts in step with its Card model. While the component is enabled, it
 * listens for property updates on the card's bus, and each update only marks the view dirty.
 * Update then redraws at most once per frame through UpdateUINow, which caches the child objects
 * via Init on first use. Move-start events drive flip and grow tweens, and a flip holds back the
 * sprite swap until the card is edge-on. Running tweens are tracked so ReleaseObject can finish
 * them, drop the model and hand the GameObject back to the pool.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Base;
using static Jalbelio.Events.PrivateChannel;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace AlraVex
{
    /// <summary>
    /// Mediator responsible for controling the UI components representing a Card
    /// the actual asset provider is in attributes.cs
    /// </summary>
    [ExecuteInEditMode]
    public class CardViewModel : LanmeLia, IPoolRelease
    {
        /// <summary>
        /// Serialized so a card set in the inspector gets its listeners in OnEnable. At runtime
        /// AttachModel replaces it.
        /// </summary>
        [SerializeField]
        protected Card card;
        protected CardViewAttributes attributes;

        protected Image ui_img;
        protected Text ui_txt;
        protected GameObject ui_highlight;
        protected GameObject ui_card_stars_trail;
        protected CanvasGroup ui_canvas_group;

        public GameObject container;  // if not assigned then `gameObject` above will be used
        public GameObject notInteractable;

        /// <summary>
        /// Each tween started by DoFlipAnimation or DoGrowAnimation is added here and removes
        /// itself on completion. The list therefore holds only tweens still running, which
        /// ReleaseObject finishes.
        /// </summary>
        protected List<Tweener> runningAnimations = new List<Tweener>(2);
        /// <summary>
        /// True from the start of a flip until its first half ends. While it is set, UpdateUINow
        /// leaves the sprite and text alone, so the face does not change while the card is still
        /// visible.
        /// </summary>
        protected bool flipAnimationInprogress;
        /// <summary>
        /// Set by UpdateUI and cleared at the end of UpdateUINow, so several model changes in one
        /// frame cause a single redraw.
        /// </summary>
        protected bool uiDirty;

        #region ANIM
        public float flipDuration = 0.3f;

        public float growAnimationMaxSize = 1.5f;
        #endregion

        #region UNITY
        /// <summary>
        /// Because of ExecuteInEditMode this also runs in the editor, so the dirty-flag redraw
        /// works outside play mode too.
        /// </summary>
        private void Update()
        {
            if(uiDirty)
            {
                UpdateUINow();
            }
        }

        private void Start()
        {
            base.Start();
        }

        void OnEnable()
        {
            AttachListeners();
        }

        void OnDisable()
        {
            DetachListeners();
        }
        #endregion

        #region EVENTS

        // Listeners for all the model properties
        void AttachListeners()
        {
            if(card != null)
            {
                card.myBus.AddListener<PropertyUpdateForView<CardFace>>(this, AtCardFaceChanged);
                card.myBus.AddListener<PropertyUpdate<CardValue>>(this, AtCardValueChanged);
                card.myBus.AddListener<PropertyUpdate<CardHighlight>>(this, AtCardHighlightChanged);
                card.myBus.AddListener<PropertyUpdate<CardStarsTrail>>(this, AtCardStarsTrailUpdated);
                card.myBus.AddListener<PropertyUpdate<bool>>(this, AtCardUpdateBool);
            }
        }

        // Perhaps unnecessary since when the model is destroyed the listeners will go too
        void DetachListeners()
        {
            if(card != null)
            {
                card.myBus.RemoveAllListeners(this);
            }
        }
        #endregion

        /// <summary>
        /// The old listeners are removed first so the view stops reacting to the previous card. The
        /// new card is then subscribed, the children are cached and the UI is drawn at once instead
        /// of waiting for the next Update.
        /// </summary>
        public void AttachModel(Card newCard)
        {
            if(card != null)
            {
                DetachListeners();
                card = null;
            }
            card = newCard;
            AttachListeners();
            Init();
            UpdateUINow();
        }

        /// <summary>
        /// When the cached references already exist, this returns at once, so repeated calls are
        /// cheap. Children are looked up by exact name under container, which falls back to this
        /// GameObject, and any missing child throws. The CanvasGroup and CardViewAttributes must be
        /// on this GameObject itself, not on container.
        /// </summary>
        public virtual void Init()
        {
            if(ui_img != null && ui_txt != null && ui_highlight != null)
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

            var textTrans = container.transform.Find("Text");
            if(textTrans == null)
            {
                throw new UnityException("CardViewModel malformed prefab, no Text child");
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
            ui_txt = textTrans.gameObject.GetComponent<Text>();
            ui_highlight = highlightTrans.gameObject;
            ui_card_stars_trail = cardStarsTrans.gameObject;
            ui_canvas_group = gameObject.GetComponent<CanvasGroup>();
            attributes = GetComponent<CardViewAttributes>();
        }

        #region GetModel Change Callbacks
        public virtual void AtCardFaceChanged(PropertyUpdateForView<CardFace> e)
        {
            // if has to be animated do anim and update uo at end
            if(e.withAnimation)
            {
                // The event is built only to carry flipDuration. DoFlipAnimation reads nothing but
                // its animation duration, so the null piles are never touched there. The redraw is
                // requested when the first half ends, when the card is edge-on.
                DoFlipAnimation(new BoardChannel.MoveCardsFromPileToPileStart(null, null, null, BoardChannel.MoveCardSource.CONTROLLER, false, flipDuration), () =>
                                {
                                    UpdateUI();
                                });
            }
            else
            {
                UpdateUI();
            }
        }

        public void AtCardValueChanged(PropertyUpdate<CardValue> e)
        {
            UpdateUI();
        }

        public void AtCardHighlightChanged(PropertyUpdate<CardHighlight> e)
        {
            UpdateUI();
        }

        public void AtCardStarsTrailUpdated(PropertyUpdate<CardStarsTrail> e)
        {
            // The stars trail is toggled directly rather than through the dirty flag, so Init must
            // already have cached ui_card_stars_trail.
            ui_card_stars_trail.SetActive(card.HasStarsTrail());
        }

        protected void AtCardUpdateBool(PropertyUpdate<bool> e)
        {
            // Only the bool property named interactable affects the view; other bool updates are
            // ignored.
            if(e.name == "interactable")
            {
                UpdateUI();
            }
        }
        #endregion

        public void UpdateUI()
        {
            uiDirty = true;
        }

        protected virtual void UpdateUINow()
        {
            if(ui_img == null)
            {
                Init();
            }

            if(card == null)
            {
                throw new UnityException("Cannot update UI because no model card");
            }

            // update name
            gameObject.name = card.ToString();
            // otherwise update content with sprite (but use try/catch so sprites based on suits and values don't break the game)
            try
            {
                // During a flip the sprite, text and colour are skipped. The flip's first-half
                // callback clears the flag and calls UpdateUI, so they are redrawn on the
                // following frame.
                if(!flipAnimationInprogress)
                {
                    ui_img.sprite = attributes.GetResourceSprite(card);

                    if(card.IsFaceUp())
                    {
                        this.Log("VM turn face up" + card.ToString());
                        ui_txt.enabled = true;
                        ui_txt.text = CardDebug.CardValueText[card.Value];
                    }
                    else
                    {
                        ui_txt.enabled = false;
                        ui_txt.text = string.Empty;
                    }

                    ui_txt.color = attributes.GetCardColor(card);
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

            // update spites:
            try
            {
                // This runs in its own try block, so a failed sprite lookup above does not stop
                // the highlight and overlay updates.
                ui_highlight.SetActive(card.IsHighlighted());
                ui_canvas_group.alpha = 1.0f;
                if(notInteractable == null)
                {
                    Debug.LogWarning("Card prefab does not have notInteractable GO");
                }
                else
                {
                    // The greyed-out overlay shows only for a face-up card that is not
                    // interactable and whose nearest parent pile view has type Pile. A face-down
                    // card, or a card in any other pile, never shows it.
                    bool isScalling = GetCardPileParentView() != null && GetCardPileParentView().GetModel().pileType == CardPileType.Pile;
                    notInteractable.SetActive(card.IsFaceUp() && !card.IsInteractable && isScalling);
                }
            }
            catch(Exception exception)
            {
                Debug.LogException(exception);
            }

            // This is cleared even when an exception was caught above, so a failing redraw is not
            // retried every frame.
            uiDirty = false;
        }

        // getters
        public Card GetCard()
        {
            return card;
        }

        public CardPileViewModel GetCardPileParentView()
        {
            // Searches this GameObject and its ancestors, so the result changes when the card view
            // is reparented under another pile.
            return gameObject.GetComponentInParent<CardPileViewModel>();
        }

        #region pool handling

        public void ReleaseObject()
        {
            // DOTween's Kill(true) completes the tween first, which runs its OnComplete and
            // removes it from runningAnimations. The loop therefore walks a copy so the list it
            // enumerates is not changed. The grow tween's completion calls GetCard(), so the
            // tweens must finish before card is set to null below.
            foreach(Tweener tweener in new List<Tweener>(runningAnimations))
            {
                if(tweener != null)
                {
                    tweener.Kill(true);
                }
            }
            runningAnimations.Clear();
            flipAnimationInprogress = false;
            // Drops the listeners on the released card's bus so the pooled view no longer receives
            // that card's updates.
            card.myBus.ClearAllEventListeners();
            card = null;
            // Alpha is reset so a reused view starts fully visible.
            ui_canvas_group.alpha = 1.0f;
            PoolManager.ReleaseObject(gameObject);
        }
        #endregion

        public void SetInteractibility(bool newValue)
        {
            // This CanvasGroup flag controls whether UI input reaches the card. It is separate
            // from the Card's IsInteractable, which only drives the notInteractable overlay.
            GetComponent<CanvasGroup>().interactable = newValue;
        }

        #region game video callbacks

        /// <summary>
        /// Draw to discard flips the card face up, and discard to draw flips it face down. Any move
        /// onto a Foundation grows and shrinks the card, and every other move gets no animation
        /// here.
        /// </summary>
        public virtual void AtMoveCardsFromPileToPileStart(BoardChannel.MoveCardsFromPileToPileStart e)
        {
            // if is a move between draw and discard pile flip the card 180 degrees
            if(e.fromPile.pileType == CardPileType.Deck_Draw && e.toPile.pileType == CardPileType.Deck_Discard)
            {
                DoFlipAnimation(e, () =>
                                {
                                    UpdateUI();
                                });
                // update place in model right away so moving a card back to draw pile will not start before flipping up completes
                GetCard().TurnFaceUp(false);
            }
            else if(e.fromPile.pileType == CardPileType.Deck_Discard && e.toPile.pileType == CardPileType.Deck_Draw)
            {
                DoFlipAnimation(e, () =>
                                {
                                    UpdateUI();
                                });
                // update place in model right away so moving a card back to draw pile will not start before flipping up completes
                GetCard().TurnFaceDown();
            }
            else if(e.toPile.pileType == CardPileType.Foundation)
            {
                DoGrowAnimation(e);
            }
        }

        /// <summary>
        /// Both halves are created and started together, and the second waits durationWithHalf
        /// before rotating back. With animationDuration 0.3, the card turns to -90 degrees on Y in
        /// 0.135 s, and the redraw callback runs then. It turns back to 0 over the remaining 0.165
        /// s.
        /// </summary>
        public void DoFlipAnimation(BoardChannel.MoveCardsFromPileToPileStart e, UnityAction step1Callback)
        {
            flipAnimationInprogress = true;
            float durationWithHalf = e.animationDuration * 0.45f;
            var rotateStep1 = gameObject.transform.DOLocalRotate(new Vector3(transform.rotation.x, -90, transform.rotation.z), durationWithHalf).SetEase(Ease.Linear);

            rotateStep1.OnComplete(() =>
                                   {
                                       flipAnimationInprogress = false;
                                       step1Callback();
                                       runningAnimations.Remove(rotateStep1);
                                   });
            rotateStep1.Play();
            runningAnimations.Add(rotateStep1);

            var rotateStep2 = gameObject.transform.DOLocalRotate(new Vector3(0, 0, 0), e.animationDuration - durationWithHalf).SetEase(Ease.Linear).SetDelay(durationWithHalf);
            rotateStep2.OnComplete(() =>
                                   {
                                       runningAnimations.Remove(rotateStep2);
                                   });
            rotateStep2.Play();
            runningAnimations.Add(rotateStep2);
        }

        /// <summary>
        /// With growAnimationMaxSize 1.5 and animationDuration 0.4, the card scales up to 1.5 over
        /// 0.18 s and turns face up in the model at the peak. It then shrinks back to 1 over the
        /// remaining 0.22 s, because the second tween is delayed by the first one's length.
        /// </summary>
        public void DoGrowAnimation(BoardChannel.MoveCardsFromPileToPileStart e)
        {
            var durationWithHalf = e.animationDuration * 0.45f;
            var scaleStep1 = gameObject.transform.DOScale(growAnimationMaxSize, durationWithHalf).SetEase(Ease.Linear);
            scaleStep1.OnComplete(() =>
                                  {
                                      GetCard().TurnFaceUp(false);
                                      runningAnimations.Remove(scaleStep1);
                                  });
            scaleStep1.Play();
            runningAnimations.Add(scaleStep1);

            var scaleStep2 = gameObject.transform.DOScale(1f, e.animationDuration - durationWithHalf).SetEase(Ease.Linear).SetDelay(durationWithHalf);
            scaleStep2.OnComplete(() =>
                                  {
                                      runningAnimations.Remove(scaleStep2);
                                  });
            scaleStep2.Play();
            runningAnimations.Add(scaleStep2);
        }

        #endregion
    }
}
