/*
 * Presents one CardPileModel as a pooled Unity object. It holds the pile's CardViewModel children
 * in model order and hands their layout to an ICardPileViewBehaviour chosen by pile type. It also
 * keeps the highlight, the letter label and the tap handler in step with the pile. AttachModel has
 * to run before the other members, which read pileModel and viewBehaviour. Adding a view places it
 * at its model index, subscribes to the card's face changes and rearranges the pile; removing a
 * view unsubscribes it. Layout runs only while canArrangeCards is set, except through
 * ForceArrangeCards. ReleaseObject resets the object and returns it to the pool.
 */
using Jalbelio.Base;

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AlraVex {
    [ExecuteInEditMode]
    public class CardPileViewModel : LanmeLia, IPoolRelease {
        [SerializeField]
        private CardPileModel pileModel;
        [SerializeField]
        private GameObject ui_highlight;

        /// <summary>
        /// Kept in the same order as pileModel.cards; the behaviours receive this same list
        /// instance, so they see every later add and remove.
        /// </summary>
        private List<CardViewModel> cardViews = new List<CardViewModel>();
        /// <summary>
        /// Null until AttachModel or SetNewBehaviour runs; Reset sets it back to null.
        /// </summary>
        private ICardPileViewBehaviour viewBehaviour;
        public bool _movingPileReserved = false;

        /// <summary>
        /// Gates ArrangeCardViews and the arrange step inside AttachModel; ForceArrangeCards
        /// ignores it.
        /// </summary>
        public bool canArrangeCards = false;

        /// <summary>
        /// Resolved lazily and then cached: a child named "Container" if one exists, otherwise this
        /// object's own transform. Card views are parented here.
        /// </summary>
        public Transform container  {
            get {
                if (_container != null) {
                    return _container;
                }
                _container = transform.Find("Container");
                if (_container != null) {
                    return _container;
                }
                _container = transform;
                return _container;
            }
        }
        
        protected Transform _container;

        private DrawTouchInput drawFunction;
        private Text letterText;

        #region CVM functions

        /// <summary>
        /// The old behaviour is reset before it is replaced.
        /// </summary>
        public void SetNewBehaviour(ICardPileViewBehaviour beh) {
            if (viewBehaviour != null) {
                viewBehaviour.Reset();
                viewBehaviour = null;
            }
            viewBehaviour = beh;
        }

        /// <summary>
        /// The dynamic behaviour is built over the shared cardViews list; no arrange happens here.
        /// </summary>
        public void SetNewBehaviourDynamic(float maxHeightForTableau, bool firstCardMoreSpace = true) {
           SetNewBehaviour(new CardPileViewBehaviourPileDynamic(cardViews, this, maxHeightForTableau, firstCardMoreSpace));
        }

        /// <summary>
        /// Pile gets the pile behaviour and Moving gets the moving-pile behaviour; every other
        /// type, including foundations and both deck piles, gets the deck behaviour.
        /// </summary>
        public void AttachModel(CardPileModel model) {
            pileModel = model;
            switch (model.pileType) {
                case CardPileType.Pile: viewBehaviour = new CardPileViewBehaviourPile(cardViews, this); 
                    break;
                case CardPileType.Moving: viewBehaviour = new CardPileViewBehaviourMovingPile(cardViews, this);
                    break;
                default: viewBehaviour = new CardPileViewBehaviourDeck(cardViews, this);
                    break;
            }
            if (canArrangeCards) {
                viewBehaviour.ArrangeCardViews();
            }
            AddEventListeners();
            gameObject.name = pileModel.pileType.ToString();

            drawFunction = GetComponent<DrawTouchInput>();
            CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
            if (drawFunction != null) {
                // The tap handler is only active for draw-deck, tableau and foundation piles;
                // UpdateDrawFunction later switches it for tableau and foundation piles according
                // to whether they hold cards.
                drawFunction.enabled = (pileModel.pileType == CardPileType.Deck_Draw) ||
                 (pileModel.pileType == CardPileType.Pile) ||
                   (pileModel.pileType == CardPileType.Foundation);
            }
            // A moving pile lets raycasts through, so pointer input reaches the piles under it. A
            // CanvasGroup must be present on this object.
            canvasGroup.blocksRaycasts = !(pileModel.pileType == CardPileType.Moving);

            if (pileModel.pileType == CardPileType.Foundation || pileModel.pileType == CardPileType.Pile) {
                // The letter label is looked up as a sibling, under the parent transform.
                Transform uiTextField = transform.parent.Find("LetterText");
                if (uiTextField != null) {
                    letterText = uiTextField.GetComponent<Text>();
                }
                UpdateBaseText();
            }
        }

        public CardPileModel GetModel() {
            return pileModel;
        }

        public int GetCardViewCount() {
            return cardViews.Count;
        }

        public Vector3 GetNextVisibleCardPosition(int movingCardViewCount) {
            if (viewBehaviour == null) {
                Debug.LogError("CVM no behaviour" + pileModel.ToString());
            }
            // When no behaviour is set the error is logged but execution goes on. The behaviour's
            // local position is converted to world space through this transform.
            return transform.TransformPoint(viewBehaviour.GetNextVisibleCardLocalPosition(movingCardViewCount));
        }

        public List<Card> GetCardsAfterCardView(CardViewModel view) {
            Card viewCard = view.GetCard();
            // Blocked cards yield no followers, except on the draw deck.
            if(!viewCard.IsInteractable && pileModel.pileType != CardPileType.Deck_Draw) {
                return new List<Card>();
            }
            return pileModel.GetVisibleCardsAfter(viewCard);
        }

        public CardViewModel GetFirstCardView() {
            if (cardViews.Count == 0) {
                return null;
            }
            return cardViews[0];
        }
        public CardViewModel GetLastCardView() {
            if (cardViews.Count == 0) {
                return null;
            }
            return cardViews[cardViews.Count - 1];
        }

        public List<CardViewModel> GetAllCardViews() {
            // Returns a copy, so callers can change it without changing the pile.
            return new List<CardViewModel>(cardViews);
        }

        public List<CardViewModel> GetVisibleCardViews() {
            List<CardViewModel> visibleCVs = new List<CardViewModel>();
            foreach (CardViewModel cv in cardViews) {
                if (cv.GetCard().IsInteractable) {
                    visibleCVs.Add(cv);
                }
            }
            return visibleCVs;
        }

        public void AddCardView(CardViewModel view) {
            view.gameObject.transform.SetParent(container, false);
            // Example: the model holds [A,B,C] and the views hold [A,C]; B has index 1 < 2, so it
            // goes in at 1, and its sibling index keeps the draw order the same as the list. An
            // index of −1 or one past the end appends the view instead.
            int indexOfCard = pileModel.cards.IndexOf(view.GetCard());

            if (indexOfCard >= 0 && indexOfCard < cardViews.Count) {
                cardViews.Insert(indexOfCard, view);
                view.transform.SetSiblingIndex(indexOfCard);
            } else {
                cardViews.Add(view);
            }

            UpdateBaseText();
            UpdateDrawFunction();
            ArrangeCardViews();

            view.GetCard().myBus.AddListener<Jalbelio.Events.PrivateChannel.PropertyUpdate<CardFace>>(this, AtCardFaceChanged);
        }

        /// <summary>
        /// Works like AddCardView for each view, but it updates and arranges only once, after the
        /// whole batch.
        /// </summary>
        public void AddCardViews(List<CardViewModel> views) {
            foreach(CardViewModel view in views) {
                view.gameObject.transform.SetParent(container, false);
                int indexOfCard = pileModel.cards.IndexOf(view.GetCard());

                if (indexOfCard >= 0 && indexOfCard < cardViews.Count) {
                    cardViews.Insert(indexOfCard, view);
                    view.transform.SetSiblingIndex(indexOfCard);
                } else {
                    cardViews.Add(view);
                }
                view.GetCard().myBus.AddListener<Jalbelio.Events.PrivateChannel.PropertyUpdate<CardFace>>(this, AtCardFaceChanged);

                // Cards arriving on a discard or foundation pile are turned face up.
                if (GetModel().pileType == CardPileType.Deck_Discard || GetModel().pileType == CardPileType.Foundation) {
                    view.GetCard().TurnFaceUp(false);
                }
            }

            UpdateBaseText();
            UpdateDrawFunction();
            ArrangeCardViews();
        }

        public void RemoveCardView(CardViewModel view) {
            cardViews.Remove(view);
            view.GetCard().myBus.RemoveAllListeners(this);
            // Deck behaviours are not rearranged when cards leave.
            if (!(viewBehaviour is CardPileViewBehaviourDeck)) {
                ArrangeCardViews();
            }
            UpdateBaseText();
            UpdateDrawFunction();
        }

        /// <summary>
        /// Only tableau and foundation piles are affected. With cards present the tap handler is
        /// turned off and its empty-pile hint is withdrawn; when the pile is empty the handler is
        /// turned back on.
        /// </summary>
        public void UpdateDrawFunction() {
            if (cardViews.Count > 0) {
                if (drawFunction != null) {
                    if (pileModel.pileType == CardPileType.Pile || 
                        pileModel.pileType == CardPileType.Foundation) {
                        drawFunction.enabled = false;
                        drawFunction.RemoveCardHint();
                    }
                }
            } else {
                if (drawFunction != null) {
                    if (pileModel.pileType == CardPileType.Pile ||
                        pileModel.pileType == CardPileType.Foundation) {
                        drawFunction.enabled = true;
                    }
                }
            }
        }

        public void RemoveCardViews(List<CardViewModel> views) {
            for (int i = 0; i < views.Count; i++) {
                cardViews.Remove(views[i]);
                views[i].GetCard().myBus.RemoveAllListeners(this);
            }
            UpdateBaseText();
            UpdateDrawFunction();
            if (!(viewBehaviour is CardPileViewBehaviourDeck)) {
                ArrangeCardViews();
            }
        }

        /// <summary>
        /// Face changes only trigger a rearrange for tableau piles, and not for cards flagged
        /// ignoreArrangeCardForMagicCard.
        /// </summary>
        public void AtCardFaceChanged(Jalbelio.Events.PrivateChannel.PropertyUpdate<CardFace> e) {
            if (pileModel.pileType != CardPileType.Pile) {
                return;
            }
            if (e.sender is Card) {
                Card c = (Card)e.sender;
                if (c.ignoreArrangeCardForMagicCard) {
                    return;
                }
            }
            if (viewBehaviour is CardPileViewBehaviourDeck == false) {
                ArrangeCardViews();
            }
        }

        #endregion

        #region events
        private void AddEventListeners() {
            pileModel.pileBus.AddListener<Jalbelio.Events.PrivateChannel.PropertyUpdate<PileHighlight>>(this, AtPileHighlightChanged);
        }

        /// <summary>
        /// Both removals check for null so that they work on a partly set-up object during Reset.
        /// </summary>
        private void RemoveEventListeners() {

            if (pileModel != null) {
                pileModel.pileBus.RemoveListener<Jalbelio.Events.PrivateChannel.PropertyUpdate<PileHighlight>>(this, AtPileHighlightChanged);
            }
            if (cardViews != null) {
                Card c;
                for (int i = 0; i < cardViews.Count; i++) {
                    c = cardViews[i].GetCard();
                    if (c != null) {
                        c.myBus.RemoveAllListeners(this);
                    }
                }
            }
        }

        // UI update from model
        private void AtPileHighlightChanged(Jalbelio.Events.PrivateChannel.PropertyUpdate<PileHighlight> e) {
            // The highlight object follows the model's IsHighlighted state; the event is ignored
            // when its sender is not a CardPileModel.
            if (e.sender is CardPileModel) {
                CardPileModel cm = (CardPileModel)e.sender;
                if (ui_highlight != null) {
                    ui_highlight.SetActive(cm.IsHighlighted());
                }
            }
        }

        #endregion

        #region ToString

        public override string ToString() {
            return "Card Pile View " + pileModel.pileType + " has " + cardViews.Count + " cards ";
        }
        #endregion

        #region IPoolRelease

        public void Reset() {
            RemoveEventListeners();
            cardViews.Clear();
            if (ui_highlight != null) {
                ui_highlight.SetActive(false);
            }
            // viewBehaviour must be set here, since it is used without a null check.
            viewBehaviour.Reset();
            viewBehaviour = null;
            letterText = null;
        }

        public void ReleaseObject() {
            // Any CardViewModel still found under this object makes the release fail.
            if (GetComponentInChildren<CardViewModel>() != null) {
                throw new UnityException("Cannot release PileVM because has cards in it");
            }
            // Reset runs while pileModel is still set, because removing the listeners needs the
            // model's bus.
            Reset();
            pileModel.pileBus.ClearAllEventListeners();
            pileModel = null;
            _movingPileReserved = false;
            canArrangeCards = false;

            name = "PileOutOfJob";
            PoolManager.ReleaseObject(gameObject);
        }

        public void ArrangeCardViews() {
            if (canArrangeCards) {
                viewBehaviour.ArrangeCardViews();
            }
        }

        /// <summary>
        /// Force Always ArrangeCardViews because we got scearios like select magic card and then 
        /// move it to another pile or something then do magic card again, it will not opperate
        /// correctly becuase of autoarrage
        /// </summary>
        public void ForceArrangeCards () {
            viewBehaviour.ArrangeCardViews();
        }

        #endregion

        public List<CardViewModel> GetCardViews() {
            return cardViews;
        }

        /// <summary>
        /// The label shows when the pile is empty, or when it has a single view whose object is
        /// inactive; otherwise it is hidden. enabled is only written when its value changes.
        /// </summary>
        private void UpdateBaseText() {
            if (letterText != null) {

                // If multiple viewCards then turn off, animation messes up
                // items at different heights, this could be more efficient.
                bool x;
                if (cardViews.Count > 0) {
                    if (cardViews.Count == 1 && !cardViews[0].gameObject.activeSelf) {
                        x = true;
                    } else {
                        x = false;
                    }
                } else {
                    x = true;
                }
                if (letterText.enabled != x) {
                    letterText.enabled = x;
                }
            }
        }

        /// <summary>
        /// returns bounds in pile material. in other words the bounds change for each pile.
        /// </summary>
        /// <param name="card">the specific card view you want </param>
        public Bounds GetVisibleCardsBounds (CardViewModel card = null) {
            // Spans from the given card, or from the first visible card when it is null or not
            // visible, to the bottom edge of the last visible card. Each localPosition y is taken
            // as the card's top, and the bottom card's sizeDelta.y is subtracted from it. Example:
            // top y 0, last y −120, height 200 gives bottom −320, height 320 and centre y −160,
            // which is then converted through the parent's transform.
            List<CardViewModel> visibleCards = GetVisibleCardViews();
            if(visibleCards == null || visibleCards.Count == 0) {
                return new Bounds();
            }
            int indexOfCardWantingToDrag = 0;
            if(card != null) {
                if(visibleCards.Contains(card)) {
                    indexOfCardWantingToDrag = visibleCards.IndexOf(card);
                }
            }
            RectTransform topVisibleCard = visibleCards[indexOfCardWantingToDrag].GetComponent<RectTransform>();
            RectTransform bottomVisibleCard = visibleCards[visibleCards.Count - 1].GetComponent<RectTransform>();


            Vector2 topCardItemPosition = topVisibleCard.localPosition;
            Vector2 bottomCardItemPosition = bottomVisibleCard.transform.localPosition - new Vector3(0, bottomVisibleCard.sizeDelta.y, 0);

            float trueHeight = topCardItemPosition.y - bottomCardItemPosition.y;
            Vector2 newCenterPos = new Vector2(topCardItemPosition.x, topCardItemPosition.y - trueHeight / 2);
            newCenterPos = base.transform.parent.TransformPoint(newCenterPos);
            // get the top card.and bring it to center parent space
            Bounds v = new Bounds(newCenterPos, new Vector2(topVisibleCard.sizeDelta.x, trueHeight));
            return v;
        }
    }
}
