/*
 * Computes the vertical space a pile needs and the local position of each of its cards, using
 * offsets derived from the card height. GetPileHeight and GetCardPositions cache their results per
 * Pile in two dictionaries and use the pile's dirty flags to decide whether to recompute.
 * GetCardPositions clears localCardPositionsAreDirty after recomputing, so callers must set it
 * again whenever the pile changes. When a positive maximum height is set and the pile would be
 * taller than that, the positions switch to a compressed layout that fits inside the maximum.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Jalbelio.BoardV2
{
    public class PileViewHeightCalculator
    {
        protected float cardHeight;
        protected float cardDownYOffset;
        protected float cardUpYOffset;
        protected float secondUpCardYOffset;

        protected float minimumCardDownYOffset;
        protected float minimumSecondUpCardYOffset;

        protected float defaultPileHeight;
        protected float maxPileHeight;
        protected bool restrictPileHeight;

        /// <summary>
        /// Per-card depth step: each visible card is placed 10 units further into negative z than
        /// the card before it.
        /// </summary>
        protected float zOffset = 10.0f;

        protected Dictionary<Pile, Vector3[]> positionCache = new Dictionary<Pile, Vector3[]>();
        protected Dictionary<Pile, float> heightCache = new Dictionary<Pile, float>();

        public PileViewHeightCalculator(float cardHeight, float defaultPileHeight, float maxPileHeight)
        {
            this.cardHeight = cardHeight;
            this.defaultPileHeight = defaultPileHeight;

            this.maxPileHeight = maxPileHeight;
            // A maximum of zero or below turns off the restricted layout entirely.
            if (maxPileHeight > 0.0f)
            {
                restrictPileHeight = true;
            }

            SetCardsOffset();
        }

        /// <summary>
        /// Offsets are negative fractions of cardHeight, so cards step downward. With cardHeight
        /// 200, the face-down step is -20, the face-up step -60, the gap after the first face-up
        /// card -100, and the compressed face-down and first face-up steps are -10 and -80.
        /// </summary>
        protected virtual void SetCardsOffset()
        {
            cardDownYOffset = -(cardHeight * 0.1f);
            cardUpYOffset = -(cardHeight * 0.3f);
            secondUpCardYOffset = -(cardHeight * 0.5f);
            minimumCardDownYOffset = -(cardHeight * 0.05f);
            minimumSecondUpCardYOffset = -(cardHeight * 0.4f);
        }

        public void UpdateMaxPileHeight(float newPileHeight)
        {
            maxPileHeight = newPileHeight;
            // This uses the same rule as the constructor: a positive value enables the
            // restriction.
            restrictPileHeight = (maxPileHeight > 0.0f) ? true : false;
        }

        // Returns the height needed for all cards in the pile
        // does a calculation and puts the pile and height in a dictionary to cache the calculation
        public float GetPileHeight(Pile pile)
        {
            // When the flag is false, the pile must already have a cache entry; otherwise the
            // dictionary lookup throws.
            if (pile.heightIsDirty)
            {
                // Only Tableau piles with more than one card grow; every other pile reports
                // defaultPileHeight.
                if (pile.type == Pile.Type.Tableau && pile.cards.Count > 1)
                {
                    float totalHeight = 0.0f;
                    int faceDownCards = pile.ValidFaceDownCount;
                    int faceUpCards = pile.ValidCount - faceDownCards;
                    // Example: defaultPileHeight 300, cardHeight 200, 3 face-down and 4 face-up
                    // valid cards gives 300 + 3×20 = 360, then 100 + 2×60 = 220 more, so 580 in
                    // total.
                    totalHeight = defaultPileHeight + ((faceDownCards) * Mathf.Abs(cardDownYOffset));
                    if (faceUpCards > 1)
                    {
                        totalHeight += Mathf.Abs(secondUpCardYOffset) + ((faceUpCards - 2) * Mathf.Abs(cardUpYOffset));
                    }
                    heightCache[pile] = totalHeight;
                    return totalHeight;
                }
                else
                {
                    heightCache[pile] = defaultPileHeight;
                    return defaultPileHeight;

                }
            }
            else
            {
                return heightCache[pile];
            }
        }

        public Vector3[] GetCardPositions(Pile pile)
        {
            // Checking the height here also refreshes the height cache if it is dirty.
            if (restrictPileHeight)
            {
                float pileHeight = GetPileHeight(pile);
                if (pileHeight > maxPileHeight)
                {
                    return GetCardPositionsRestricted(pile);
                }
            }

            if (pile.localCardPositionsAreDirty)
            {
                float yOffset = 0.0f;
                float zOffset = 0.0f;
                int faceDownCount = pile.ValidFaceDownCount;
                int cardUpTracker = 0;
                // The array has one slot for every card, including invalid ones. An invalid card
                // gets the current offsets but doesn't advance them, so it shares the position of
                // the next visible card.
                Vector3[] pos = new Vector3[pile.cards.Count];
                for (int i = 0; i < pos.Length; i++)
                {
                    pos[i] = new Vector3(0.0f, yOffset, zOffset);

                    Card card = pile.cards[i];

                    if (!ShouldShowCard(card)) continue;

                    // Non-Tableau piles advance only z, so their cards stack in one place.
                    if (pile.type == Pile.Type.Tableau)
                    {
                        if (card.face == Card.Face.Down)
                        {
                            yOffset += cardDownYOffset;
                        }
                        else if (cardUpTracker == faceDownCount)
                        {
                            yOffset += secondUpCardYOffset;
                        }
                        else
                        {
                            yOffset += cardUpYOffset;
                        }
                    }
                    zOffset -= this.zOffset;
                    cardUpTracker++;
                }

                positionCache[pile] = pos;
                pile.localCardPositionsAreDirty = false;
                return pos;
            }
            else
            {
                return positionCache[pile];
            }
        }

        /// <summary>
        /// Compressed layout: face-down cards and the first face-up gap use the minimum offsets,
        /// and the remaining height is split evenly between the other face-up cards.
        /// </summary>
        Vector3[] GetCardPositionsRestricted(Pile pile)
        {
            if (pile.localCardPositionsAreDirty)
            {
                float yOffset = 0.0f;
                float zOffset = 0.0f;
                int faceDownCardCount = pile.ValidFaceDownCount;
                int faceUpCardcount = pile.ValidCount - faceDownCardCount - 1;
                //Viewable area
                float viewablePileHeight = maxPileHeight -
                    (faceDownCardCount * Mathf.Abs(minimumCardDownYOffset))
                    - Mathf.Abs(minimumSecondUpCardYOffset) - cardHeight;
                // Example: maxPileHeight 500, cardHeight 200, 3 face-down and 5 face-up visible
                // cards. faceUpCardcount = 8 − 3 − 1 = 4, viewable = 500 − 30 − 80 − 200 = 190, so
                // each step is −47.5.
                float standardOffsetY = -viewablePileHeight / faceUpCardcount; // --1 because first card, is always 0, and result is the offset between each card.
                Vector3[] pos = new Vector3[pile.cards.Count];
                int cardUpTracker = 0;
                for (int i = 0; i < pos.Length; i++)
                {
                    pos[i] = new Vector3(0, yOffset, zOffset);

                    Card c = pile.cards[i];
                    if (!ShouldShowCard(c)) continue;

                    if (pile.type == Pile.Type.Tableau)
                    {
                        if (c.face == Card.Face.Down)
                        {
                            yOffset += minimumCardDownYOffset;
                        }
                        else if (cardUpTracker == faceDownCardCount)
                        {
                            yOffset += minimumSecondUpCardYOffset;
                        }
                        else
                        {
                            yOffset += standardOffsetY;
                        }
                    }
                    zOffset -= this.zOffset;
                    cardUpTracker++;
                }

                positionCache[pile] = pos;
                pile.localCardPositionsAreDirty = false;
                return pos;
            }
            else
            {
                return positionCache[pile];
            }
        }

        /// <summary>
        /// After clearing, a pile whose dirty flags are false has no cache entry, so its flags must
        /// be set before it is queried again.
        /// </summary>
        public void ClearCache()
        {
            positionCache.Clear();
            heightCache.Clear();
        }

        /// <summary>
        /// A card's visibility is Card.IsValid, the same notion behind the pile's Valid counts used
        /// in the height formulas.
        /// </summary>
        bool ShouldShowCard(Card c)
        {
            return c.IsValid;
        }
    }
}
