/*
 * Presents one board pile in the UI. Init binds the view to a board model, and AttachPile then
 * links a Pile, switches on the background container for that pile's type and, for draw piles,
 * adds a DrawDeckInput component. Card views are reparented under containerCards and given sibling
 * indices, so their draw order follows the pile's card order. SetHeight resizes the rect and
 * SetHighlight toggles a highlight object. ReleaseObject undoes the attachment and hands the
 * GameObject back to the pool, so the same instance can later be attached to another pile. In
 * debug builds, draw and discard piles also get a text label child driven by a count component.
 */
using UnityEngine;

namespace Jalbelio.BoardV2
{
    public class PileView : SolitaireBoardGOComponent, IPoolRelease
    {
        /// <summary>
        /// Parent of the card view transforms; the sibling order here is the visual stacking order,
        /// and CardViewCount walks these children.
        /// </summary>
        public GameObject containerCards;
        /// <summary>
        /// Type-specific backgrounds: DisableCustomUI turns all four off and UpdateCustomUI turns
        /// on the one that matches the attached pile's type, so Temp piles get none.
        /// </summary>
        public GameObject containerFoundation;
        public GameObject containerTableau;
        public GameObject containerDraw;
        public GameObject containerDiscard;

        public GameObject highlightContainer;

        RectTransform rectTransform;

        public Pile myPile;

        /// <summary>
        /// When true, the debug count label is placed 150 units below the pile's anchor point
        /// instead of 150 above it.
        /// </summary>
        public bool debugBelow;
        /// <summary>
        /// The label is created only when this is set, the build is a debug build, and the pile is
        /// a draw or discard pile.
        /// </summary>
        public bool addDebugNumbers = true;

        public override void Init(SolitaireBoardModel boardModel)
        {
            // Throws if myBoard is already set, so each instance is initialised once per use;
            // reusing a pooled view depends on myBoard being cleared again before the next Init.
            if (myBoard != null)
            {
                throw new UnityException("PileView myBoard is not null. Did you call Init twice or did you not recyle correctly?");
            }
            myBoard = boardModel;
        }

        public void AttachPile(Pile pile)
        {
            myPile = pile;
            // Everything is switched off first, so a reused view doesn't keep the previous pile
            // type's background active alongside the new one.
            DisableCustomUI();
            UpdateCustomUI();
            // This re-applies the background that UpdateCustomUI just enabled; for discard and
            // Temp piles it changes nothing.
            SetBackgroundActive(true);
            if (addDebugNumbers && Debug.isDebugBuild)
                AddDebugCount();
        }

        void UpdateCustomUI()
        {
            switch (myPile.type)
            {
                case Pile.Type.Foundation:
                    containerFoundation.SetActive(true);
                    break;
                case Pile.Type.Tableau:
                    containerTableau.SetActive(true);
                    break;
                case Pile.Type.DeckDraw:
                    containerDraw.SetActive(true);
                    // ReleaseObject looks this component up, releases it and destroys it;
                    // otherwise a reused view would keep draw-deck input after being attached to
                    // another pile type.
                    gameObject.AddComponent<DrawDeckInput>().Init(myBoard);
                    break;
                case Pile.Type.DeckDiscard:
                    containerDiscard.SetActive(true);
                    break;
                case Pile.Type.Temp:
                    break;
            }
        }

        void DisableCustomUI()
        {
            containerFoundation.SetActive(false);
            containerTableau.SetActive(false);
            containerDraw.SetActive(false);
            containerDiscard.SetActive(false);
        }

        public Transform GetContainer()
        {
            return containerCards.transform;
        }

        public void AddCard(CardView card)
        {
            Transform inContainer = GetContainer();
            // worldPositionStays is true, so a card moved in from another pile keeps its on-screen
            // position at the moment of reparenting; its scale is reset afterwards.
            if (card.transform.parent != inContainer)
            {
                card.transform.SetParent(inContainer, true);
            }
            card.transform.localScale = Vector3.one;
            // The sibling index equals the card's index in the model pile, so a card at index 3 is
            // drawn over the cards at indices 0–2, because later UI siblings render on top.
            card.transform.SetSiblingIndex(myPile.GetCardIndex(card.myCard));
        }

        /// <summary>
        /// Overload for callers that choose the sibling index and local position themselves instead
        /// of deriving them from the pile.
        /// </summary>
        public void AddCard(CardView card, int siblingIndex, Vector3 localPos)
        {
            Transform inContainer = GetContainer();
            if (card.transform.parent != inContainer)
            {
                card.transform.SetParent(inContainer, true);
            }
            card.transform.localScale = Vector3.one;
            card.transform.SetSiblingIndex(siblingIndex);
            card.transform.localPosition = localPos;
        }

        public void SetHeight(float height)
        {
            // The RectTransform is looked up on first use and cached for later calls.
            if (rectTransform == null) { rectTransform = GetComponent<RectTransform>(); }
            Vector2 size = rectTransform.sizeDelta;
            size.y = height;
            rectTransform.sizeDelta = size;
        }

        /// <returns>returns true if state is different from previous state</returns>
        public bool SetHighlight(bool highlightEnabled)
        {
            // SetActive is called only on a real change, and the return value lets callers react
            // only when the state flips.
            if (highlightContainer.gameObject.activeSelf != highlightEnabled)
            {
                highlightContainer.gameObject.SetActive(highlightEnabled);
                return true;
            }
            return false;
        }

        public void ReleaseObject()
        {
            // Only views that were attached as draw piles carry this component.
            var drawComponent = gameObject.GetComponent<DrawDeckInput>();
            if (drawComponent != null)
            {
                drawComponent.Release();
                GameObject.Destroy(drawComponent);
            }

            // Cleanup order: clear the highlight, run OnDestroy, drop the pile reference, return
            // the object to the pool, and then remove the debug label.
            SetHighlight(false);
            OnDestroy();
            myPile = null;
            PoolManager.ReleaseObject(gameObject);

            if (Debug.isDebugBuild)
                RemoveDebugCount();
        }

        void AddDebugCount()
        {
            if (myPile == null)
            {
                return;
            }
            if (myPile.type == Pile.Type.DeckDraw || myPile.type == Pile.Type.DeckDiscard)
            {
                GameObject go = new GameObject();
                go.name = "DebugCount";

                // The label is a direct child of the view itself, not of containerCards, so
                // RemoveDebugCount can find it by name and CardViewCount never counts it.
                go.transform.SetParent(transform);
                go.layer = transform.gameObject.layer;
                go.transform.SetAsLastSibling();
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;

                RectTransform rt = go.AddComponent<RectTransform>();

                if (!debugBelow)
                {
                    rt.anchoredPosition = new Vector2(0, 150);
                }
                else
                {
                    rt.anchoredPosition = new Vector2(0, -150);
                }
                rt.sizeDelta = new Vector2(200, 75);

                UnityEngine.UI.Text text = go.AddComponent<UnityEngine.UI.Text>();
                // The label uses Unity's built-in font, so the label needs no font asset in the
                // project.
                text.font = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
                text.fontSize = 60;
                text.resizeTextMinSize = 20;
                text.resizeTextMaxSize = 80;
                text.resizeTextForBestFit = true;
                text.alignment = TextAnchor.MiddleCenter;
                text.color = Color.black;

                // The count component is given the pile it reads from; the label text depends on
                // it.
                Jalbelio.BoardV2.Test.PileViewDebugCount autoCounting = go.AddComponent<Jalbelio.BoardV2.Test.PileViewDebugCount>();
                autoCounting.Init(myPile);
            }
        }

        void RemoveDebugCount()
        {
            // Transform.Find with a plain name searches only direct children, which matches where
            // AddDebugCount parents the label.
            Transform t = transform.Find("DebugCount");
            if (t != null)
            {
                Destroy(t.gameObject);
            }
        }

        /// <summary>
        /// DeckDiscard and Temp piles are left alone here, so the discard background is set only by
        /// DisableCustomUI and UpdateCustomUI.
        /// </summary>
        public void SetBackgroundActive(bool active)
        {
            switch (myPile.type)
            {
                case Pile.Type.Foundation:
                    if (containerFoundation.activeSelf != active)
                    {
                        containerFoundation.SetActive(active);
                    }
                    break;
                case Pile.Type.Tableau:
                    if (containerTableau.activeSelf != active)
                    {
                        containerTableau.SetActive(active);
                    }
                    break;
                case Pile.Type.DeckDraw:
                    if (containerDraw.activeSelf != active)
                    {
                        containerDraw.SetActive(active);
                    }
                    break;
            }
        }

        /// <summary>
        /// Counts children of containerCards that have at least one child of their own. A child
        /// with a LightCardView counts only while its animationContainer is active. Example: one
        /// empty child, one LightCardView with an inactive container and one plain card with
        /// children give a count of 1.
        /// </summary>
        public int CardViewCount
        {
            get
            {
                int count = 0;
                int childCount = containerCards.transform.childCount;
                for (int i = 0; i < childCount; i++)
                {
                    Transform child = containerCards.transform.GetChild(i);
                    if (child.childCount > 0)
                    {
                        LightCardView lightcard = child.GetComponent<LightCardView>();
                        if (lightcard == null)
                        {
                            count++;
                        }
                        else
                        {
                            if (lightcard.animationContainer.gameObject.activeSelf)
                            {
                                count++;
                            }
                        }
                    }
                }
                return count;
            }
        }
    }
}
